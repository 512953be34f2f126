/*
 * Keeps a four-way mute status for the BGM and SE mixer groups: 0 means neither is muted, 1 means
 * BGM is muted, 2 means SE is muted and 3 means both are muted. The status is loaded from
 * Settings.es3 on Start. Shift plus the configured key or the switch button cycles it, and
 * SetVolume recomputes it from the decibel level each VolumeSetting reports. SetStatus then shows
 * the matching sprite, writes the mixer's BGMVolume and SEVolume, and saves the status. A
 * switch-driven change (In) pushes mute states back to the VolumeSetting sliders, which call
 * SetVolume and set _mode to Out.
 */
using ES3Types;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace AudioManager
{
    public class AudioSwitch : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private Button switchButton;
        [SerializeField] private Sprite[] switchImages;
        [SerializeField] private AudioMixer audioMixer;
        [SerializeField] private VolumeSetting[] volumeSettings;
        [SerializeField] private string[] switchButtonHideScenes;

        [Header("Parameter")]
        public Key key;
        public bool isKeyEnable = true;
        /// <summary>
        /// Index into switchImages and the case chosen in SetStatus; ChangeStatus keeps it below
        /// switchImages.Length.
        /// </summary>
        public int audioStatus;

        private Mode _mode;
        /// <summary>
        /// Last level each group reported through SetVolume, in decibels; both start at 0f, so
        /// status 0 before any report writes 0 dB to the mixer.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, float> _volumes = new()
        {
            { "BGM", default },
            { "SE", default }
        };

        private void OnEnable()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void Start()
        {
            // The inspector value is the fallback when no saved status exists or loading throws.
            var defaultValue = audioStatus;
            try
            {
                audioStatus = ES3.Load("AudioStatus", "Settings.es3", defaultValue);
            }
            catch
            {
                audioStatus = defaultValue;
            }

            SetStatus();
        }

        private void Update()
        {
            if (!isKeyEnable) return;

            var keyboard = Keyboard.current;
            if (keyboard is null) return;
            // Fires once, on the frame the key is released while either Shift key is held.
            if (!(keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed) || !keyboard[key].wasReleasedThisFrame) return;

            ChangeStatus();
        }

        public void SetVolume(string typeOfMixer, float volume)
        {
            // Marks the change as slider-driven, so the SetStatus reached through SetMute leaves
            // the VolumeSetting components alone.
            _mode = Mode.Out;

            _volumes[typeOfMixer] = volume;
            SetMute();
        }

        private void SetMute()
        {
            // -80f can be matched exactly because VolumeSetting clamps every level to at least -80
            // dB, so a slider at 0 reports exactly -80; for example, BGM -80 and SE -6 give status
            // 1.
            if (_volumes["BGM"] != -80f && _volumes["SE"] != -80f)
            {
                audioStatus = 0;
            }
            else if (_volumes["BGM"] == -80f && _volumes["SE"] != -80f)
            {
                audioStatus = 1;
            }
            else if (_volumes["BGM"] != -80f && _volumes["SE"] == -80f)
            {
                audioStatus = 2;
            }
            else if (_volumes["BGM"] == -80f && _volumes["SE"] == -80f)
            {
                audioStatus = 3;
            }

            SetStatus();
        }

        private void SetStatus()
        {
            // Sprite order in switchImages must follow the status numbering.
            switchButton.GetComponent<Image>().sprite = switchImages[audioStatus];

            switch (audioStatus)
            {
                case 0:
                    audioMixer.SetFloat("BGMVolume", _volumes["BGM"]);
                    audioMixer.SetFloat("SEVolume", _volumes["SE"]);

                    if (_mode == Mode.In)
                    {
                        volumeSettings[0].SetMute(false);
                        volumeSettings[1].SetMute(false);
                    }

                    break;
                case 1:
                    audioMixer.SetFloat("BGMVolume", -80f);
                    audioMixer.SetFloat("SEVolume", _volumes["SE"]);

                    if (_mode == Mode.In)
                    {
                        volumeSettings[0].SetMute(true);
                    }

                    break;
                case 2:
                    audioMixer.SetFloat("BGMVolume", _volumes["BGM"]);
                    audioMixer.SetFloat("SEVolume", -80f);

                    if (_mode == Mode.In)
                    {
                        volumeSettings[0].SetMute(false);
                        volumeSettings[1].SetMute(true);
                    }

                    break;
                case 3:
                    audioMixer.SetFloat("BGMVolume", -80f);
                    audioMixer.SetFloat("SEVolume", -80f);

                    if (_mode == Mode.In)
                    {
                        volumeSettings[0].SetMute(true);
                        volumeSettings[1].SetMute(true);
                    }

                    break;
            }

            try
            {
                // Saved on every status change, whichever path caused it; an IOException is logged
                // and not rethrown.
                ES3.Save("AudioStatus", audioStatus, "Settings.es3");
            }
            catch (IOException e)
            {
                Debug.LogWarning(e.Message);
            }
        }

        private void ChangeStatus()
        {
            // Marks the change as switch-driven, so SetStatus forwards mute states to the
            // VolumeSetting components.
            _mode = Mode.In;

            // Wraps to 0 after the last sprite: with four sprites the cycle is 0, 1, 2, 3, 0.
            if (audioStatus >= switchImages.Length - 1) audioStatus = 0;
            else audioStatus++;

            SetStatus();
        }

        public void OnButtonClicked(Button button)
        {
            // Only a button named SwitchButton triggers a cycle.
            if (button.name == "SwitchButton")
            {
                ChangeStatus();
            }
        }

        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            // OnDisable removes the handler, also on destroy; Unity's null check is kept as a guard.
            if (!this) return;

            if (switchButtonHideScenes.Contains(scene.name))
            {
                switchButton.gameObject.SetActive(false);
            }
            else
            {
                switchButton.gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private enum Mode
        {
            In,
            Out
        }
    }
}
