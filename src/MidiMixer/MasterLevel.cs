/*
 * Each frame, reads the last 256 samples of the mixed audio output for the left and right
 * channels, averages their absolute values, and writes each average to its own material's "_level"
 * float, so the two materials follow left and right loudness.
 */
using UnityEngine;

namespace MidiMixer
{
    public class MasterLevel : MonoBehaviour
    {
        public Material materialL;
        public Material materialR;

        private float[] _wavedataL;
        private float[] _wavedataR;

        private void Start()
        {
            _wavedataL = new float[256];
            _wavedataR = new float[256];
        }

        private void Update()
        {
            AudioListener.GetOutputData(_wavedataL, 0);
            AudioListener.GetOutputData(_wavedataR, 1);

            var sumL = 0.0f;
            var sumR = 0.0f;
            for (var i = 0; i < 256; i++)
            {
                sumL += Mathf.Abs(_wavedataL[i]);
                sumR += Mathf.Abs(_wavedataR[i]);
            }

            // Dividing the summed magnitudes by the buffer length gives mean absolute amplitude,
            // so silence gives 0 and louder output gives a larger value.
            sumL /= 256;
            sumR /= 256;

            materialL.SetFloat("_level",sumL);
            materialR.SetFloat("_level",sumR);
        }
    }
}
