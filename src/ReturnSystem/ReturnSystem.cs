/*
 * Offers a way back, either through a confirmation dialog or directly. The start button and Shift
 * plus the configured key each either open the dialog or raise the returnTo event, as chosen by
 * their own flag. Opening fades in a cover and then the main panel, and finally stops game time.
 * Closing restarts time and fades out in reverse. A shared lock blocks new sequences until the
 * running one ends. After each scene load the panels and lock are reset, and the start button is
 * hidden only in scenes listed by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Linq;
using DG.Tweening;

namespace ReturnSystem
{
    [RequireComponent(typeof(AudioSource))]
    public class ReturnSystem : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private GameObject mainPanel;
        /// <summary>
        /// Index 0 plays on closing, and index 1 plays on opening and on executing.
        /// </summary>
        [SerializeField] private AudioClip[] audioClips;
        [SerializeField] private ScriptableEvent.GameEvent returnTo;
        [SerializeField] private GameObject startButton;

        [Header("Parameter")]
        public bool isButtonOpenDialog = true;
        public bool isKeyEnable = true;
        public bool isShortcutOpenDialog = false;
        public Key key;
        public string[] startButtonHideScenes;

        private AudioSource _audioSource;
        private bool _isLock;

        // ======================================
        // Unity event functions.
        // ======================================
        private void OnEnable()
        {
            // This is registered while enabled so it also runs for scenes loaded later; OnDisable
            // removes it again, also when the object is destroyed.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        // Start is called before the first frame update.
        private void Start()
        {
            _audioSource = GetComponent<AudioSource>();
            Init();
        }

        private void Init()
        {
            coverPanel.GetComponent<CanvasGroup>().alpha = 0;
            mainPanel.GetComponent<CanvasGroup>().alpha = 0;
            coverPanel.SetActive(false);
            mainPanel.SetActive(false);
            // This also releases the lock that Execute leaves set, because Init runs again after
            // every scene load.
            _isLock = false;
        }

        // Update is called once per frame.
        private void Update()
        {
            if (!isKeyEnable)
            {
                return;
            }

            var keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return;
            }
            // Shift + Key
            if ((keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed) && keyboard[key].wasReleasedThisFrame)
            {
                if (isShortcutOpenDialog)
                {
                    OpenDialog();
                }
                else
                {
                    Execute();
                }
            }
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // 念のためロック解除
            _isLock = false;
        }

        public void OpenDialog()
        {
            // The activeSelf check blocks a second open while the dialog is showing, even after
            // its lock has been released.
            if (!_isLock && !mainPanel.activeSelf)
            {
                _isLock = true;
                // Time restarts before the fades because DOTween tweens run on scaled time by
                // default and would not advance at a time scale of zero.
                Time.timeScale = 1;
                _audioSource.PlayOneShot(audioClips[1]);
                // The canvas is raised one step while the dialog is open, and CloseDialog
                // subtracts the same step, so opens and closes must stay paired.
                GetComponentInChildren<Canvas>().sortingOrder += 1;
                coverPanel.SetActive(true);
                mainPanel.SetActive(true);

                coverPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetLink(coverPanel).OnComplete(() =>
                {
                    mainPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetLink(mainPanel).OnComplete(() =>
                    {
                        _isLock = false;
                        Time.timeScale = 0;
                    });
                });
            }
        }

        private void CloseDialog()
        {
            if (!_isLock)
            {
                _isLock = true;
                Time.timeScale = 1;
                _audioSource.PlayOneShot(audioClips[0]);

                mainPanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetLink(mainPanel).OnComplete(() =>
                {
                    coverPanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetLink(coverPanel).OnComplete(() =>
                    {
                        GetComponentInChildren<Canvas>().sortingOrder -= 1;
                        mainPanel.SetActive(false);
                        coverPanel.SetActive(false);
                        _isLock = false;
                    });
                });
            }
        }

        private void Execute()
        {
            if (!_isLock)
            {
                // The lock is left set until Init or OnDisable clears it, so repeated presses
                // raise the event only once.
                _isLock = true;
                // Time is restored in case the open dialog had paused it.
                Time.timeScale = 1;
                _audioSource.PlayOneShot(audioClips[1]);
                returnTo.Raise();
            }
        }

        public void OnButtonClicked(Button button)
        {
            // Buttons are told apart by GameObject name, and any other name does nothing.
            switch (button.name)
            {
                case "StartButton":
                    if (isButtonOpenDialog)
                    {
                        OpenDialog();
                    }
                    else
                    {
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

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Unity's bool conversion is false for a destroyed component, so a handler that is
            // still registered for a destroyed object does nothing.
            if (this)
            {
                Init();
                if (startButtonHideScenes.Contains(scene.name))
                {
                    startButton.SetActive(false);
                }
                else
                {
                    startButton.SetActive(true);
                }
            }
        }
    }
}
