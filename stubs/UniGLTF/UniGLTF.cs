// Stand-in for UniGLTF (a glTF import/export package): only its vector extension the chord
// sequencer uses to write positions and scales, Vector3.ToArray().
using UnityEngine;

namespace UniGLTF
{
    public static class UnityExtensions
    {
        /// <summary>The vector's components in order: { x, y, z }.</summary>
        public static float[] ToArray(this Vector3 v) => new[] { v.x, v.y, v.z };
    }
}
