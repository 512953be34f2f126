/*
 * Shows a modal message box. Appearance fades in a cover panel, then slides the message panel down
 * from above the screen to its vertical centre. The OK button slides the panel below the screen,
 * fades the cover out and parks the panel above the top edge again. A shared lock makes each
 * sequence ignore further calls until its tweens finish, so opening and closing never overlap.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace NameManager
{
    [RequireComponent(typeof(AudioSource))]
    public class MessageManager : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private GameObject messagePanel;
        [SerializeField] private AudioClip[] audioClips;
        [SerializeField] private TextMeshProUGUI messageText;

        private AudioSource _audioSource;
        private bool _isLock;

        private void Start()
        {
            _audioSource = GetComponent<AudioSource>();

            // The cover starts transparent so that the first fade-in runs from zero.
            coverPanel.GetComponent<CanvasGroup>().alpha = 0;
            coverPanel.SetActive(false);

            Init();
        }

        private void Init()
        {
            var height = transform.parent.GetComponent<CanvasScaler>().referenceResolution.y;

            // The parent CanvasScaler's reference height converts the panel height into screen
            // pixels. For example, a 1080-pixel screen, a 1080 reference and a 400-high panel give
            // 1080 × (1 + 200/1080) = 1280, which puts the panel half its height above the top
            // edge.
            var originalY = Screen.height * (1 + messagePanel.GetComponent<RectTransform>().sizeDelta.y * 0.5f / height);
            messagePanel.transform.position = new Vector3(messagePanel.transform.position.x, originalY, messagePanel.transform.position.z);
        }

        public void Appearance()
        {
            if (!_isLock)
            {
                _isLock = true;

                coverPanel.SetActive(true);
                messagePanel.SetActive(true);

                coverPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetLink(coverPanel).OnComplete(() =>
                {
                    messagePanel.transform.DOMoveY(Screen.height * 0.5f, 0.5f).SetEase(Ease.InOutCubic).SetLink(messagePanel).OnComplete(() =>
                    {
                        _isLock = false;
                    });
                });
            }
        }

        private void CloseMessagePanel(AudioClip audioClip)
        {
            if (!_isLock)
            {
                _audioSource.PlayOneShot(audioClip);
                _isLock = true;

                var y = -1 * messagePanel.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
                messagePanel.transform.DOMoveY(y, 0.5f).SetEase(Ease.InOutCubic).SetLink(coverPanel).OnComplete(() =>
                {
                    coverPanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetLink(coverPanel).OnComplete(() =>
                    {
                        // The panel is parked back above the screen so that the next Appearance
                        // slides in from the top.
                        Init();
                        _isLock = false;
                        coverPanel.SetActive(false);
                    });
                });
            }
        }

        public void OnButtonClicked(Button button)
        {
            switch (button.name)
            {
                case "OKButton":
                    // At least two clips are needed, and button names other than OKButton are
                    // ignored.
                    CloseMessagePanel(audioClips[1]);
                    break;
            }
        }

        public void SetMessageText(string message)
        {
            messageText.text = message;
        }
    }
}
