// Stand-in for the Tobii eye tracker's Unity API (a device): the gaze point and head pose are what
// the player's `gaze X Y` / `gaze off` commands last set; with no gaze set, nothing is recent.
using UnityEngine;

namespace Tobii.Gaming
{
    public struct GazePoint
    {
        internal bool recent;
        public Vector2 Screen { get; internal set; }
        public bool IsRecent() => recent;
    }

    public struct HeadPose
    {
        internal bool recent;
        public Quaternion Rotation { get; internal set; }
        public Vector3 Position { get; internal set; }
        public bool IsRecent() => recent;
    }

    public static class TobiiAPI
    {
        private static Vector2? _gaze;

        // A new run starts with no gaze from the last one.
        static TobiiAPI() { UnityEngine.Internal.Engine.ResetHooks += () => _gaze = null; }

        /// <summary>The device's reading: a gaze point on the screen, or none (null).</summary>
        public static void SetGaze(Vector2? screenPoint) => _gaze = screenPoint;

        public static GazePoint GetGazePoint() => new GazePoint { recent = _gaze.HasValue, Screen = _gaze ?? Vector2.zero };

        /// <summary>The head turns toward the gaze: yaw and pitch follow its offset from the screen's center.</summary>
        public static HeadPose GetHeadPose()
        {
            if (!_gaze.HasValue) return new HeadPose { Rotation = Quaternion.identity };
            var g = _gaze.Value;
            float yaw = (g.x / UnityEngine.Screen.width - 0.5f) * 60f;
            float pitch = -(g.y / UnityEngine.Screen.height - 0.5f) * 40f;
            return new HeadPose { recent = true, Rotation = Quaternion.Euler(pitch, yaw, 0f), Position = new Vector3(0f, 0f, 600f) };
        }
    }
}
