/*
 * Drives a pair of VU meter fills from one AudioSource. Each frame it takes 1024 samples per
 * channel and computes their RMS. It scales the RMS by the mixer parameter's current gain,
 * converted from decibels to linear, then converts back to decibels. Finally it maps the result
 * into the decibelMin to decibelMax range as an image fill amount.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace MidiMixer
{
    public class TrackLevel : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private Image vuMeterImageL;
        [SerializeField] private Image vuMeterImageR;
        [SerializeField] private AudioMixer audioMixer;
        [SerializeField] private Slider volumeSlider;
        [SerializeField] private AudioSource audioSource;

        [Header("Parameter")]
        public float decibelMin = -80.0f;
        /// <summary>
        /// With no initializer this is 0 dB unless set in the Inspector.
        /// </summary>
        public float decibelMax;

        public string typeOfMixer;

        /// <summary>
        /// Allocated once and refilled every frame.
        /// </summary>
        private readonly float[] _waveDataL = new float[1024];
        private readonly float[] _waveDataR = new float[1024];

        private void Update()
        {
            audioSource.GetOutputData(_waveDataL, 0);
            audioSource.GetOutputData(_waveDataR, 1);
            var sumL = _waveDataL.Select(x => x * x).Sum();
            var sumR = _waveDataR.Select(x => x * x).Sum();

            var level = GetMixerVolume(typeOfMixer);
            // Converts decibels to a linear factor: -6 dB gives 10^(-0.3), about 0.5, and 0 dB
            // gives 1.
            var linear = Mathf.Pow(10.0f, level / 20.0f);

            var rmsValueL = Mathf.Sqrt(sumL / _waveDataL.Length);
            var rmsValueR = Mathf.Sqrt(sumR / _waveDataR.Length);
            
            rmsValueL *= linear;
            rmsValueR *= linear;

            // Zero RMS (silence) goes straight to decibelMin, avoiding Log10 of 0.
            var dbL = rmsValueL > 0 ? 20.0f * Mathf.Log10(rmsValueL) : decibelMin;
            var dbR = rmsValueR > 0 ? 20.0f * Mathf.Log10(rmsValueR) : decibelMin;

            vuMeterImageL.fillAmount = DecibelToFillAmountValue(dbL);
            vuMeterImageR.fillAmount = DecibelToFillAmountValue(dbR);
        }

        private float GetMixerVolume(string parameterName)
        {
            audioMixer.GetFloat(parameterName, out var volume);
            return volume;
        }

        private float DecibelToFillAmountValue(float dB)
        {
            // 上限と下限を設ける
            var db = dB;
            if (db > decibelMax)
                db = decibelMax;
            else if (db < decibelMin)
                db = decibelMin;

            // With -80 and 0 as limits, -20 dB gives 60 / 80 = 0.75 and anything at or above 0 dB
            // fills fully.
            return (db - decibelMin) / (decibelMax - decibelMin);
        }
    }
}
