/*
 * Shows a help dialog. Shift plus a configurable key toggles it, and the StartButton and
 * CloseButton UI buttons open and close it. Opening and closing fade a cover panel and a main
 * panel one after the other through their CanvasGroups. _isLock is held for the whole one-second
 * sequence so overlapping requests are dropped, and _isOpend flips only when a sequence finishes.
 * Time.timeScale is 1 during the fades and 0 once the dialog is fully open. A sceneLoaded handler
 * shows the start button only in scenes listed in startButtonShowScenes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.InputSystem;

namespace HelpSystem {
    /// <summary>
    /// ヘルプシステムを管理するクラス
    /// </summary>
    public class HelpSystem : MonoBehaviour {

        [Header("Assets")]
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private GameObject mainPanel;
        /// <summary>
        /// Index 1 plays on open and index 0 on close, so at least two clips are needed.
        /// </summary>
        [SerializeField] private AudioClip[] audioClips;
        [SerializeField] private GameObject startButton;

        [Header("Parameter")]
        public Key key;
        public bool isKeyEnable = true;
        public string[] startButtonShowScenes;
        private AudioSource _audioSource;
        private bool _isLock;
        /// <summary>
        /// True only from the end of the open sequence to the end of the close sequence; during
        /// either fade it still holds the previous state.
        /// </summary>
        private bool _isOpend;


        /// <summary>
        /// Subscribed while enabled and removed in OnDisable, so after a disable and re-enable the
        /// start button still follows scene loads.
        /// </summary>
        private void OnEnable() {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void Start() {
            // Panels start transparent and hidden, which matches _isOpend starting false.
            coverPanel.GetComponent<CanvasGroup>().alpha = 0f;
            mainPanel.GetComponent<CanvasGroup>().alpha = 0f;
            coverPanel.SetActive(false);
            mainPanel.SetActive(false);
            _audioSource = GetComponent<AudioSource>();
        }

        private void Update() {
            if (!isKeyEnable) {
                return;
            }

            var keyboard = Keyboard.current;
            if (keyboard == null) {
                return;
            }

            // Shift must be held when the key is released. If the key is released twice during the
            // open fade, both releases call OpenDialog because _isOpend is still false, and the
            // lock ignores the second call.
            if (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed) {
                if (keyboard[key].wasReleasedThisFrame) {
                    if (!_isOpend) {
                        OpenDialog();
                    } else {
                        CloseDialog();
                    }
                }
            }
        }

        private void OpenDialog() {
            if (!_isLock) {
                _isLock = true;

                // Set to 1 before the fades because DOTween tweens advance with scaled time by
                // default and would stall while the dialog has time paused.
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
                                _isOpend = true;
                                // 時間を止める
                                Time.timeScale = 0;
                            });
                    });
            }
        }

        private void CloseDialog() {
            if (!_isLock) {
                _isLock = true;
                // Unpauses first so the fade-outs can run; time stays at 1 after closing.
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
                                _isOpend = false;
                            });
                    });
            }
        }

        /// <summary>
        /// ボタンが押されたら呼ばれる関数
        /// </summary>
        /// <param name="button">押されたボタンのInspector</param>
        public void OnButtonClicked(Button button) {
            switch (button.name) {
                case "StartButton":
                    OpenDialog();
                    break;
                case "CloseButton":
                    CloseDialog();
                    break;
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
            // A destroyed component compares equal to null through Unity's overloaded operator, so
            // the handler stops if this object was destroyed while still subscribed.
            if (!this)
                return;

            // Scene names must match exactly; an empty list hides the button in every scene.
            if (!startButtonShowScenes.Contains(scene.name)) {
                startButton.SetActive(false);
            }
            else {
                startButton.SetActive(true);
            }
        }

        private void OnDisable() {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            _isLock = false;
            // Kills this dialog's fades only; the completion callbacks of killed fades do not run,
            // so _isOpend and the sort order keep their current values.
            DOTween.Kill(coverPanel.GetComponent<CanvasGroup>());
            DOTween.Kill(mainPanel.GetComponent<CanvasGroup>());
        }
    }
}
