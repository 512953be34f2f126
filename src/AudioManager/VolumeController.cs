/*
 * Manages the volume settings dialog and routes the manager AudioSources into the mixer. Start
 * assigns every AudioSource on BGMManager and SEManager to the BGM and SE groups, hides the cover
 * and main panels, and parks the main panel just off the right edge. A button named StartButton
 * opens the dialog: the cover fades in, then the main panel slides to the centre. CloseButton
 * slides the panel off to the left, fades the cover out and returns the panel to its parked spot.
 * isLock blocks a second open or close until the running animation chain finishes.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AudioManager
{
    [RequireComponent(typeof(AudioSource))]
    public class VolumeController : MonoBehaviour
    {
        [Header("Asset")]
        [SerializeField] private AudioMixer audioMixer;
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private AudioClip[] audioClips;
        [SerializeField] private GameObject startButton;

        [Header("Parameter")]
        public string[] startButtonShowScenes;

        private AudioSource audioSource;
        private AudioSource[] bgmAudioSources;
        private AudioSource[] seAudioSources;
        private AudioSwitch audioSwitch;
        /// <summary>
        /// True while an open or close animation chain runs; set at its start and cleared in its
        /// last OnComplete.
        /// </summary>
        private bool isLock;
        /// <summary>
        /// Screen x of the main panel's parked, hidden position; CloseDialog reuses it so each open
        /// starts from the same place.
        /// </summary>
        private float initPositionX;

        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// 初期処理
        /// </summary>
        private void Start()
        {
            // AudioMixerの各Groupにマネージャーの要素をひもづける関数
            JointAudioMixer();

            // ----- オブジェクトのアクティベート管理 ----- //
            coverPanel.GetComponent<CanvasGroup>().alpha = 0;

            // 見えないくらいまで右方向へシフトさせる
            var width = mainPanel.transform.parent.GetComponent<CanvasScaler>().referenceResolution.x;
            // Screen width plus half the panel width converted from reference units to pixels, so
            // the panel's left edge sits at the right screen edge; for example, a 1920 px screen,
            // 1920 reference width and an 800-wide panel give 1920 + 400 = 2320.
            initPositionX = Screen.width + (mainPanel.GetComponent<RectTransform>().sizeDelta.x * 0.5f * Screen.width) / width;
            mainPanel.transform.position = new Vector3(initPositionX, mainPanel.transform.position.y, mainPanel.transform.position.z);

            coverPanel.SetActive(false);
            mainPanel.SetActive(false);

            audioSource = GetComponent<AudioSource>();
            // Found by object name; the dialog raises and lowers its canvas order together with
            // the dialog's own canvases.
            audioSwitch = GameObject.Find("AudioSwitch").GetComponent<AudioSwitch>();
        }

        /// <summary>
        /// AudioMixerの各Groupにマネージャーの要素をひもづける関数
        /// </summary>
        private void JointAudioMixer()
        {
            bgmAudioSources = GameObject.Find("BGMManager").GetComponents<AudioSource>();
            if (bgmAudioSources.Length != 0)
            {
                foreach (var bgmAudioSource in bgmAudioSources)
                {
                    // Uses the first group FindMatchingGroups returns for the path; each
                    // AudioSource on the manager object is rerouted.
                    bgmAudioSource.outputAudioMixerGroup = audioMixer.FindMatchingGroups("BGM")[0];
                }
            }

            seAudioSources = GameObject.Find("SEManager").GetComponents<AudioSource>();
            if (seAudioSources.Length != 0)
            {
                foreach (var seAudioSource in seAudioSources)
                {
                    seAudioSource.outputAudioMixerGroup = audioMixer.FindMatchingGroups("SE")[0];
                }
            }
        }

        /// <summary>
        /// システム設定を開く関数
        /// </summary>
        private void OpenDialog()
        {
            // The click sound plays even when isLock rejects the open.
            audioSource.PlayOneShot(audioClips[1]);

            if (!isLock)
            {
                isLock = true;

                // 子要素のCanvasのソートオーダーを１増やす
                foreach (var child in transform.GetChildren())
                {
                    var canvas = child.GetComponent<Canvas>();
                    if (canvas)
                    {
                        canvas.sortingOrder += 1;
                    }
                }

                // The switch canvas is raised by the same step as the dialog canvases; CloseDialog
                // lowers both by one after the fade-out, so opens and closes must stay paired or
                // the orders drift.
                audioSwitch.gameObject.GetComponentInChildren<Canvas>().sortingOrder += 1;

                coverPanel.SetActive(true);
                // Both panels are activated before the tweens run; SetLink ties each tween to its
                // panel, and DOTween then kills the tween when that object is destroyed; isLock
                // clears only when the slide-in ends, one second after the click.
                mainPanel.SetActive(true);

                // 背景カバーパネルのフェードイン処理
                coverPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetLink(coverPanel).OnComplete(() =>
                {
                    // メインパネルのスライドイン処理
                    mainPanel.transform.DOMoveX(Screen.width * 0.5f, 0.5f).SetEase(Ease.InOutCubic).SetLink(mainPanel).OnComplete(() => { isLock = false; });
                });
            }
        }

        /// <summary>
        /// システム設定を閉じる関数
        /// </summary>
        private void CloseDialog()
        {
            audioSource.PlayOneShot(audioClips[0]);

            if (!isLock)
            {
                isLock = true;

                var width = mainPanel.transform.parent.GetComponent<CanvasScaler>().referenceResolution.x;
                // Negative half the panel width in pixels, which puts the panel's right edge at
                // the left screen edge; with the example sizes this is -400.
                var mainPanelShiftPositionX = -1 * (mainPanel.GetComponent<RectTransform>().sizeDelta.x * 0.5f * Screen.width) / width; ;

                // メインパネルのスライドアウト処理
                mainPanel.transform.DOMoveX(mainPanelShiftPositionX, 0.5f).SetEase(Ease.InOutCubic).SetLink(mainPanel).OnComplete(() =>
                {
                    // 背景カバーパネルのフェードアウト処理
                    coverPanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetLink(coverPanel).OnComplete(() =>
                    {
                        // 子要素のCanvasのソートオーダーを１減らす
                        foreach (var child in transform.GetChildren())
                        {
                            var canvas = child.GetComponent<Canvas>();
                            if (canvas)
                            {
                                canvas.sortingOrder -= 1;
                            }
                        }

                        audioSwitch.gameObject.GetComponentInChildren<Canvas>().sortingOrder -= 1;

                        // Moves the hidden panel back to the right-hand parked position, so the
                        // next open slides in from the right again.
                        mainPanel.transform.position = new Vector3(initPositionX, mainPanel.transform.position.y, mainPanel.transform.position.z);
                        mainPanel.SetActive(false);
                        coverPanel.SetActive(false);

                        isLock = false;
                    });
                });
            }
        }

        /// <summary>
        /// Button用の処理を呼ぶ関数
        /// </summary>
        /// <param name="button">クリックされたボタン</param>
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
                default:
                    break;
            }
        }

        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            // The Unity null check skips the handler if the component is already destroyed while
            // still subscribed.
            if (!this) return;

            if (startButtonShowScenes.Contains(scene.name))
            {
                startButton.SetActive(true);
            }
            else
            {
                startButton.SetActive(false);
            }
        }

        private void OnDisable()
        {
            // Paired with OnEnable, so a disabled or destroyed controller stops receiving scene
            // loads.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
