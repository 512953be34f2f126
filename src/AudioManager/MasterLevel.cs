/*
 * Each frame, reads 256 samples per channel of the listener's mixed output, averages their
 * absolute values, and writes the left and right results to the _level float of two materials.
 */
using UnityEngine;

namespace AudioManager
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

            var wavePeakL = 0f;
            var wavePeakR = 0f;

            // For samples within -1 to 1 the mean absolute value lies between 0 and 1.
            for (var i = 0; i < 256; i++)
            {
                wavePeakL += Mathf.Abs(_wavedataL[i]);
                wavePeakR += Mathf.Abs(_wavedataR[i]);
            }

            wavePeakL /= 256;
            wavePeakR /= 256;

            materialL.SetFloat("_level", wavePeakL);
            materialR.SetFloat("_level", wavePeakR);
        }
    }
}
