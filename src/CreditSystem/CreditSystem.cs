/*
 * Opens and closes a credits dialog. A StartButton click plays a sound and raises the sorting
 * order of every child canvas by one. It then shows the cover, main panel and entertainment
 * objects, starts the player's run, fades the cover in, and afterwards slides the main panel to
 * the screen centre. A CloseButton click slides the panel past the right edge, then fades the
 * cover out. Only after that does it lower the sorting orders, return the panel to its start
 * position and hide everything. Each tween is linked to its object through SetLink.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CreditSystem
{
    public class CreditSystem : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private PlayerController playerController;
        [SerializeField] private GameObject entertainment;
        /// <summary>
        /// Index 0 is played on close and index 1 on open, so at least two clips are required.
        /// </summary>
        [SerializeField] private AudioClip[] audioClips;

        private AudioSource _audioSource;

        private float _initPositionX;

        // Start is called before the first frame update
        private void Start()
        {
            // Starts transparent so the first DOFade in visibly rises from zero.
            coverPanel.GetComponent<CanvasGroup>().alpha = 0.0f;
            float referenceWidth = mainPanel.transform.parent.GetComponent<CanvasScaler>().referenceResolution.x;
            // Places the panel's centre half its width left of the screen, converting from
            // reference width to screen pixels. For example, an 800-wide panel at reference 1920
            // on a 1920-pixel screen gives -400, which puts its right edge at 0.
            _initPositionX = -1 * mainPanel.GetComponent<RectTransform>().sizeDelta.x * 0.5f * Screen.width / referenceWidth;
            mainPanel.transform.position = new Vector3(_initPositionX, mainPanel.transform.position.y, mainPanel.transform.position.z);
            
            coverPanel.SetActive(false);
            mainPanel.SetActive(false);
            entertainment.SetActive(false);

            _audioSource = GetComponent<AudioSource>();
        }

        private void OpenDialog()
        {
            _audioSource.PlayOneShot(audioClips[1]);
            
            // すべてのキャンバスにアクセスして描画順を後ろに下げる
            foreach (var cv in gameObject.GetComponentsInChildren<Canvas>(true))
            {
                // The true argument includes inactive canvases, so panels that are still hidden
                // are raised too.
                cv.sortingOrder += 1;
            }

            coverPanel.SetActive(true);
            mainPanel.SetActive(true);
            entertainment.SetActive(true);

            // プレイヤー(PlayerController)に移動開始を通知する
            playerController.Entertainment();

            // The slide starts only after the fade completes. It moves the panel's centre to half
            // the screen width.
            coverPanel.GetComponent<CanvasGroup>().DOFade(1.0f, 0.5f).SetLink(coverPanel).OnComplete(() =>
            {
                mainPanel.transform.DOMoveX(Screen.width * 0.5f, 0.5f).SetEase(Ease.InOutCubic).SetLink(mainPanel);
            });
        }

        private void CloseDialog()
        {
            _audioSource.PlayOneShot(audioClips[0]);
            
            float referenceWidth = mainPanel.transform.parent.GetComponent<CanvasScaler>().referenceResolution.x;
            // Screen width plus half the scaled panel width, so the panel ends fully off the right
            // edge.
            var destination = Screen.width + mainPanel.GetComponent<RectTransform>().sizeDelta.x * 0.5f * Screen.width / referenceWidth;
            mainPanel.transform.DOMoveX(destination, 0.5f).SetEase(Ease.InOutCubic).SetLink(mainPanel)
                .OnComplete(() =>
                {
                    coverPanel.GetComponent<CanvasGroup>().DOFade(0.0f, 0.5f).SetLink(coverPanel).OnComplete(() =>
                    {
                        foreach (var cv in gameObject.GetComponentsInChildren<Canvas>(true))
                        {
                            cv.sortingOrder -= 1;
                        }
                        // Resets to the left start position so the next open slides in from the
                        // left again.
                        mainPanel.transform.position = new Vector3(_initPositionX, mainPanel.transform.position.y, mainPanel.transform.position.z);
                        mainPanel.SetActive(false);
                        coverPanel.SetActive(false);
                        entertainment.SetActive(false);
                    });
                });
        }
        
        public void OnButtonClicked(Button button)
        {
            switch (button.name)
            {
                case "StartButton":
                    OpenDialog();
                    break;
                case "CloseButton":
                    CloseDialog();
                    break;
            }
        }
    }
}
