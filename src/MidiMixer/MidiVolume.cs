/*
 * Keeps one mixer volume parameter, named by typeOfMixer, in step with a slider, a percentage
 * label and a saved setting. Start loads the saved linear value or the default, then pushes it
 * through SetAudioMixer. SetAudioMixer updates the label, converts the value to decibels for the
 * mixer and saves it. The up and down buttons move the slider in tenths.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace MidiMixer
{
    public class MidiVolume : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private Slider volumeSlider;
        [SerializeField] private TextMeshProUGUI volumeText;
        [SerializeField] private AudioMixer audioMixer;

        public string typeOfMixer;

        [Header("Parameter")]
        public float defaultVolume = 0.5f;

        private void Start()
        {
            float value;
            try 
            {
                // The key typeOfMixer + "_Volume" is the same one SetAudioMixer writes, so each
                // mixer parameter keeps its own saved value.
                value = ES3.Load<float>(typeOfMixer + "_Volume", "Settings.es3", defaultVolume);
            }
            catch 
            {
                value = defaultVolume;
            }
            
            volumeSlider.onValueChanged.AddListener(SetAudioMixer);
            volumeSlider.value = value;
            // Called directly because assigning a slider value equal to its current one raises no
            // onValueChanged, which would leave the mixer unset.
            SetAudioMixer(value);

            volumeText.text = Mathf.Round(value * 100).ToString();
        }

        public void OnButtonClicked(Button button)
        {
            if (button.name == "VolumeUpButton")
            {
                var upValue = volumeSlider.value;
                // Snaps down to a tenth, then steps up one: 0.35 becomes 0.3, then 0.4.
                upValue = Mathf.Floor(upValue * 10) * 0.1f;
                upValue += 0.1f;
                upValue = Mathf.Clamp(upValue, 0.0f, 1.0f);
                
                volumeSlider.value = upValue;
                SetAudioMixer(upValue);
            }
            else if (button.name == "VolumeDownButton")
            {
                var downValue = volumeSlider.value;
                var oldValue = downValue;
                
                // Snaps up to a tenth, then steps down one: 0.35 becomes 0.4, then 0.3. If the
                // stored value sits just above 0.2 or 0.1 while still printing as that tenth, Ceil
                // lands a tenth higher (0.2 gives 0.3), so the extra subtraction brings the result
                // to 0.1 or 0.0. Only these two starting points get this correction.
                downValue = Mathf.Ceil(downValue * 10) * 0.1f;
                if (downValue.ToString() == "0.3" && oldValue.ToString() == "0.2" ||
                    downValue.ToString() == "0.2" && oldValue.ToString() == "0.1")
                {
                    downValue -= 0.1f;
                }
                downValue -= 0.1f;
                downValue = Mathf.Clamp(downValue, 0.0f, 1.0f);
                
                volumeSlider.value = downValue;
                SetAudioMixer(downValue);
            }
        }

        private void SetAudioMixer(float value)
        {
            volumeText.text = Mathf.Round(value * 100).ToString();

            float dB;
            // Values at or below 0.0001 map to -80 dB, so Log10 never receives 0. Otherwise 0.5
            // gives about -6.02 dB and 1 gives 0 dB.
            if (value <= 0.0001f)
            {
                dB = -80;
            }
            else
            {
                dB = Mathf.Log10(value) * 20;
            }
            
            // typeOfMixer must match an exposed parameter name on audioMixer.
            audioMixer.SetFloat(typeOfMixer, dB);

            try 
            {
                // Runs on every change, including each slider drag step. Only IOException is
                // caught and logged.
                ES3.Save(typeOfMixer + "_Volume", value, "Settings.es3");
            }
            catch (IOException e)
            {
                Debug.LogWarning(e.Message);
            }
        }
    }
}
