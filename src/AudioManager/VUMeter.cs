/*
 * Drives a stereo level meter for one mixer group. Start collects the scene's AudioSources routed
 * to the group named typeOfMixer, plus every AudioSource on the object named typeOfMixer followed
 * by Manager. Each frame, Update takes the RMS of 1024 samples per channel over the playing
 * sources and scales it by the group's Volume parameter. It then converts the result to decibels
 * and maps it onto the images' fill between decibelMin and decibelMax.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace AudioManager
{
    public class VUMeter : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private Image vuMeterImageL;
        [SerializeField] private Image vuMeterImageR;
        [SerializeField] private AudioMixer audioMixer;

        public float decibelMax;
        [Header("Parameter")]
        public float decibelMin = -80f;
        public string typeOfMixer;

        /// <summary>
        /// Keyed by typeOfMixer; Start fills the single entry that Update reads.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, AudioSource[]> audioSources = new();
        private readonly float[] waveDataL = new float[1024];
        private readonly float[] waveDataR = new float[1024];

        private void Start()
        {
            var controllerAudioSources = GameObject.Find($"{typeOfMixer}Manager").GetComponents<AudioSource>();
            var sceneAudioSources = FindObjectsByType<AudioSource>();

            var sources = new List<AudioSource>();
            foreach (var audioSource in sceneAudioSources)
            {
                // Compared against the first group FindMatchingGroups returns for that name.
                if (audioSource.outputAudioMixerGroup == audioMixer.FindMatchingGroups(typeOfMixer)[0])
                {
                    sources.Add(audioSource);
                }
            }

            audioSources[typeOfMixer] = sources.Concat(controllerAudioSources).ToArray();
        }

        private void Update()
        {
            float sumL = 0;
            float sumR = 0;
            var count = 0;

            foreach (var audioSource in audioSources[typeOfMixer])
            {
                // Destroyed or silent sources are skipped and left out of count, so the RMS
                // averages only sources that are playing.
                if (!audioSource || !audioSource.isPlaying) continue;

                count++;

                audioSource.GetOutputData(waveDataL, 0);
                audioSource.GetOutputData(waveDataR, 1);

                sumL += waveDataL.Select(x => x * x).Sum();
                sumR += waveDataR.Select(x => x * x).Sum();
            }

            if (count > 0)
            {
                var mixerVolumeDb = GetMixerVolume(typeOfMixer + "Volume");
                // Converts the mixer level from decibels to linear gain: -6 dB gives about 0.5.
                var mixerVolumeValue = Mathf.Pow(10f, mixerVolumeDb / 20f);

                // Divides by the total number of samples summed: two playing sources give 2 ×
                // 1024.
                var rms_L = Mathf.Sqrt(sumL / (count * waveDataL.Length));
                var rms_R = Mathf.Sqrt(sumR / (count * waveDataR.Length));

                rms_L *= mixerVolumeValue;
                rms_R *= mixerVolumeValue;

                // Silence gives RMS 0, whose log is undefined, so it maps to decibelMin; for
                // example, RMS 0.1 at -6 dB gain becomes about 0.05, which is -26 dB.
                var db_L = rms_L > 0 ? 20f * Mathf.Log10(rms_L) : decibelMin;
                var db_R = rms_R > 0 ? 20f * Mathf.Log10(rms_R) : decibelMin;

                vuMeterImageL.fillAmount = DecibelToFillAmountValue(db_L);
                vuMeterImageR.fillAmount = DecibelToFillAmountValue(db_R);
            }
            else
            {
                vuMeterImageL.fillAmount = 0;
                vuMeterImageR.fillAmount = 0;
            }

            return;

            float GetMixerVolume(string parameterName)
            {
                audioMixer.GetFloat(parameterName, out var volume);
                return volume;
            }

            float DecibelToFillAmountValue(float dB)
            {
                var value = dB;
                if (value > decibelMax) value = decibelMax;
                else if (value < decibelMin) value = decibelMin;

                // Linear map of the clamped level: with -80 and 0 as the bounds, -26 dB fills 54 /
                // 80 = 0.675 of the image.
                return (value - decibelMin) / (decibelMax - decibelMin);
            }
        }
    }
}
