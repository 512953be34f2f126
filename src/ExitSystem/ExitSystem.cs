/*
 * Handles quitting the game. A key release or a UI button either quits at once or first fades in a
 * confirmation dialog, whose Yes and No buttons quit or fade it back out. The dialog's cover panel
 * and main panel fade one after the other through their CanvasGroups with DOTween. _isLock is set
 * when a transition starts and cleared only in its last fade callback, so requests that arrive
 * mid-fade are dropped. Time.timeScale is forced to 1 while fading and set to 0 once the dialog is
 * fully shown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.InputSystem;

namespace ExitSystem {
    /// <summary>
    /// VRゲームを終了させるスクリプト
    /// </summary>
    public class ExitSystem : MonoBehaviour {

        /// <summary>
        /// audioClips needs at least two entries: index 1 plays on open and quit, index 0 on close.
        /// </summary>
        [Header("Assets")]
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private AudioClip[] audioClips;

        [Header("Parameter")]
        public bool isButtonOpenDialog = true;
        public bool isShortcutOpenDialog;
        public Key key;
        public bool isKeyEnable = true;
        private AudioSource _audioSource;
        private bool _isLock;

        void Start() {
            // Both panels start transparent and inactive, so the first fade-in runs from alpha 0.
            coverPanel.GetComponent<CanvasGroup>().alpha = 0f;
            mainPanel.GetComponent<CanvasGroup>().alpha = 0f;
            coverPanel.SetActive(false);
            mainPanel.SetActive(false);
            _audioSource = GetComponent<AudioSource>();
        }

        void Update() {
            if (!isKeyEnable) {
                return;
            }

            var keyboard = Keyboard.current;
            if (keyboard == null) {
                return;
            }

            // Fires on release, not press, so holding the key triggers only once.
            if (keyboard[key].wasReleasedThisFrame) {
                if (isShortcutOpenDialog) {
                    OpenDialog();
                } else {
                    Execute();
                }
            }
        }

        private void OpenDialog() {
            // The activeSelf check blocks a second open while the dialog is already up, because
            // _isLock is false again once the open fade has finished.
            if (!_isLock && !mainPanel.activeSelf) {
                _isLock = true;
                // Restored to 1 first because DOTween tweens run on scaled time by default and
                // would not advance at timeScale 0.
                Time.timeScale = 1.0f;
                _audioSource.PlayOneShot(audioClips[1]);

                // オーバーレイ / カメラ内キャンバスのソート順を調整
                GetComponentInChildren<Canvas>().sortingOrder++;

                coverPanel.SetActive(true);
                mainPanel.SetActive(true);

                // フェードイン
                coverPanel.GetComponent<CanvasGroup>()
                    .DOFade(1f, 0.5f)
                    .SetLink(coverPanel)
                    .OnComplete(() => {
                        mainPanel.GetComponent<CanvasGroup>()
                            .DOFade(1f, 0.5f)
                            .SetLink(mainPanel)
                            .OnComplete(() => {
                                _isLock = false;
                                // Time is paused only after both 0.5 s fades, one second in total.
                                Time.timeScale = 0;
                            });
                    });
            }
        }

        private void CloseDialog() {
            if (!_isLock) {
                _isLock = true;
                Time.timeScale = 1.0f;
                _audioSource.PlayOneShot(audioClips[0]);

                // フェードアウト
                mainPanel.GetComponent<CanvasGroup>()
                    .DOFade(0f, 0.5f)
                    .SetLink(mainPanel)
                    .OnComplete(() => {
                        coverPanel.GetComponent<CanvasGroup>()
                            .DOFade(0f, 0.5f)
                            .SetLink(coverPanel)
                            .OnComplete(() => {
                                // オーバーレイ / カメラ内キャンバスのソート順を調整
                                GetComponentInChildren<Canvas>().sortingOrder--;
                                mainPanel.SetActive(false);
                                coverPanel.SetActive(false);
                                _isLock = false;
                            });
                    });
            }
        }

        private void Execute() {
            if (!_isLock) {
                // The lock is never released here, so further open, close or quit requests are
                // ignored until OnDisable clears it.
                _isLock = true;
                Time.timeScale = 1.0f;
                _audioSource.PlayOneShot(audioClips[1]);
                // ゲームを終了させる
                Application.Quit();
            }
        }

        /// <summary>
        /// ボタンが押されたら呼ばれる
        /// </summary>
        /// <param name="button">押されたボタンのInspector</param>
        public void OnButtonClicked(Button button) {
            // Dispatches on the clicked GameObject's name; any name other than the three cases
            // does nothing.
            switch (button.name) {
                case "StartButton":
                    if (isButtonOpenDialog) {
                        OpenDialog();
                    } else {
                        Execute();
                    }
                    break;
                case "YesButton":
                    Execute();
                    break;
                case "NoButton":
                    CloseDialog();
                    break;
            }
        }

        private void OnDisable() {
            _isLock = false;
        }
    }
}
