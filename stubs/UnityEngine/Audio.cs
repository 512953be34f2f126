// Stand-in for Unity's audio (a device): sources and clips play nothing but say so in the log,
// output data is silence, and the mixer keeps its parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }
}
