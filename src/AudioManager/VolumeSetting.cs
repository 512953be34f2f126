/*
 * Controls one mixer group's level, chosen by typeOfMixer (BGM or SE), through a slider, up and
 * down buttons and a speaker mute button. Awake loads the saved level and mute flag from
 * Settings.es3 and applies them through the slider. Every slider change updates the speaker sprite
 * and percentage text, sets the group's Volume parameter in decibels, reports that level to
 * AudioSwitch and saves the level. isMutable is true while the group is not muted. Muting moves
 * the slider to 0 but keeps currentValue, so unmuting restores the earlier level.
 */
using ES3Types;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace AudioManager
{
    public class VolumeSetting : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private Slider volumeSlider;
        [SerializeField] private TextMeshProUGUI volumeText;
        [SerializeField] private AudioMixer audioMixer;
        [SerializeField] private GameObject speakerButton;
        [SerializeField] private Sprite[] speakerImages;
        [SerializeField] private AudioClip[] audioClips;

        [Header("Parameter")]
        public string typeOfMixer;
        /// <summary>
        /// Level the slider returns to after unmuting, between 0 and 1; it follows the slider only
        /// while isMutable is true.
        /// </summary>
        public float currentValue;
        /// <summary>
        /// True while not muted; SetMute(true) sets it false and saves it under the typeOfMixer
        /// IsMutable key.
        /// </summary>
        public bool isMutable;

        private readonly System.Collections.Generic.Dictionary<string, float> _defaultValues = new()
        {
            { "BGM", 0.5f },
            { "SE", 0.8f }
        };

        private Image _speakerImage;
        private AudioSource _audioSource;
        private AudioSwitch _audioSwitch;

        private void Awake()
        {
            _audioSwitch = GameObject.Find("AudioSwitch").GetComponent<AudioSwitch>();
            _audioSource = GetComponent<AudioSource>();
            _speakerImage = speakerButton.GetComponent<Image>();

            try
            {
                // A missing or unreadable save falls back to 0.5 for BGM and 0.8 for SE.
                currentValue = ES3.Load($"{typeOfMixer}Volume", "Settings.es3", _defaultValues[typeOfMixer]);
            }
            catch
            {
                currentValue = _defaultValues[typeOfMixer];
            }

            // The listener is added before the value is set, so the loaded level reaches the mixer
            // and AudioSwitch; the mixer drops a value set in Awake, so AudioSwitch's Start sets it
            // again. If the value equals the slider's current value, no event fires.
            volumeSlider.onValueChanged.AddListener(OnSliderValueChanged);
            volumeSlider.value = currentValue;

            try
            {
                isMutable = ES3.Load($"{typeOfMixer}IsMutable", "Settings.es3", true);
            }
            catch
            {
                isMutable = true;
            }

            // A saved muted state is replayed through the speaker button's click event; isMutable
            // is set true first so that, with the button wired to OnButtonClicked, SetMute
            // receives true and mutes.
            if (!isMutable)
            {
                isMutable = true;
                speakerButton.GetComponent<Button>().onClick.Invoke();
            }
        }

        private float ConvertVolume2dB(float volume)
        {
            // The inner clamp keeps the log argument within 0 to 1, and the outer clamp turns
            // log10(0), negative infinity, into -80; for example, 0.5 gives about -6.02 dB and 1
            // gives 0 dB.
            return Mathf.Clamp(20f * Mathf.Log10(Mathf.Clamp(volume, 0f, 1f)), -80f, 0f);
        }

        private void OnSliderValueChanged(float value)
        {
            // The click sound plays only while the panel is active and the slider has moved away
            // from currentValue.
            if (mainPanel.activeSelf && currentValue != value)
            {
                _audioSource.PlayOneShot(audioClips[1]);
            }

            ChangeUI(value);

            var dBValue = ConvertVolume2dB(value);
            audioMixer.SetFloat(typeOfMixer + "Volume", dBValue);

            // AudioSwitch recomputes its mute status from this decibel value, so a slider at 0
            // reports -80 and counts as muted there.
            _audioSwitch.SetVolume(typeOfMixer, dBValue);

            if (isMutable)
            {
                // While muted the slider sits at 0 but currentValue keeps the earlier level, such
                // as 0.7, so unmuting restores 0.7.
                currentValue = value;
            }

            try
            {
                // Saves currentValue and not the slider value, so a muted group keeps its earlier
                // level in Settings.es3.
                ES3.Save($"{typeOfMixer}Volume", currentValue, "Settings.es3");
            }
            catch (IOException e)
            {
                Debug.LogWarning(e.Message);
            }
        }

        private void ChangeUI(float value)
        {
            Sprite newImage = null;

            // Sprite 3 shows only at exactly 0, and each boundary falls in the lower band: 0.33
            // uses sprite 0 and 0.66 uses sprite 1.
            switch (value)
            {
                case 0:
                    newImage = speakerImages[3];
                    break;
                case > 0 and <= 0.33f:
                    newImage = speakerImages[0];
                    break;
                case > 0.33f and <= 0.66f:
                    newImage = speakerImages[1];
                    break;
                case > 0.66f:
                    newImage = speakerImages[2];
                    break;
            }

            _speakerImage.sprite = newImage;

            // Shown as a percentage: 0.47 displays 47.
            volumeText.text = (Mathf.Round(value * 100)).ToString();
        }

        /// <summary>
        /// Button用の処理を呼ぶ関数
        /// </summary>
        /// <param name="button">クリックされたボタン</param>
        public void OnButtonClicked(Button button)
        {
            switch (button.name)
            {
                case "VolumeUpButton":
                    float upVolume;
                    // Pressing up while muted unmutes and starts from 0, not from the kept level.
                    if (isMutable)
                    {
                        upVolume = currentValue;
                    }
                    else
                    {
                        upVolume = 0f;
                        isMutable = true;
                        try
                        {
                            ES3.Save($"{typeOfMixer}IsMutable", isMutable, "Settings.es3");
                        }
                        catch (IOException e)
                        {
                            Debug.LogWarning(e.Message);
                        }
                    }

                    // Snaps down to a tenth, then steps up: 0.47 → 0.4 → 0.5. When muted it starts
                    // from 0, so the result is 0.1. The tolerance keeps a tenth left by float steps
                    // (0.59999996) on its tenth.
                    upVolume = Mathf.Floor(upVolume * 10 + 0.001f) * 0.1f;
                    upVolume += 0.1f;
                    upVolume = Mathf.Clamp(upVolume, 0, 1);

                    volumeSlider.value = upVolume;

                    break;

                case "VolumeDownButton":
                    float downVolume;
                    if (isMutable)
                    {
                        downVolume = currentValue;
                    }
                    else
                    {
                        // When muted the start is 0, so the result clamps to 0; the slider already
                        // holds 0, so no change event fires and the group stays muted.
                        downVolume = 0f;
                    }

                    // Snaps up to a tenth: 0.47 → 0.5, then steps down to 0.4. The tolerance keeps
                    // a tenth left by float steps (0.20000002) on its tenth.
                    downVolume = Mathf.Ceil(downVolume * 10 - 0.001f) * 0.1f;

                    downVolume -= 0.1f;
                    downVolume = Mathf.Clamp(downVolume, 0, 1);

                    volumeSlider.value = downVolume;

                    break;

                case "SpeakerButton":
                    _audioSource.PlayOneShot(audioClips[0]);
                    // Passes the current not-muted flag, so the button toggles: a group that is
                    // not muted mutes, and a muted one unmutes.
                    SetMute(isMutable);
                    break;
                default:
                    break;
            }
        }

        public void SetMute(bool isMute)
        {
            if (isMute)
            {
                // isMutable goes false before the slider moves, so OnSliderValueChanged keeps
                // currentValue instead of overwriting it with 0.
                isMutable = false;
                volumeSlider.value = 0;
                try
                {
                    ES3.Save($"{typeOfMixer}IsMutable", isMutable, "Settings.es3");
                }
                catch (IOException e)
                {
                    Debug.LogWarning(e.Message);
                }
            }
            else
            {
                // isMutable goes true first so the slider change reassigns currentValue; if the
                // slider already holds currentValue, no change event fires.
                isMutable = true;
                volumeSlider.value = currentValue;
                try
                {
                    ES3.Save($"{typeOfMixer}IsMutable", isMutable, "Settings.es3");
                }
                catch (IOException e)
                {
                    Debug.LogWarning(e.Message);
                }
            }
        }
    }
}
