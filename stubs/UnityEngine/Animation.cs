// Stand-in for Unity's animation pieces: an Animator that keeps its state and parameters (nothing
// moves), AnimationCurve with linear interpolation between keys, and Gradient.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName;
        public bool IsName(string name) => stateName == name;
    }

    /// <summary>Remembers the state it was told to play and its parameters.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        private string _state;

        public void Play(string stateName) => _state = stateName;
        /// <summary>
        /// The layer index is ignored, and the state from the last Play call is reported at once,
        /// where Unity's Animator reports it only after its next update.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = _state };

        /// <summary>
        /// Any parameter name is stored and read back here, where Unity's Animator warns about a
        /// name its controller does not define.
        /// </summary>
        public void SetInteger(string name, int value) => _params[name] = value;
        public int GetInteger(string name) => _params.TryGetValue(name, out var v) && v is int i ? i : 0;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
    }

    /// <summary>A curve through its keys, straight between neighbouring keys, flat beyond the ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> _keys;

        public AnimationCurve(params Keyframe[] keys) { _keys = keys.OrderBy(k => k.time).ToList(); }

        public float Evaluate(float time)
        {
            if (_keys.Count == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            for (int i = 1; i < _keys.Count; i++)
            {
                var a = _keys[i - 1]; var b = _keys[i];
                if (time <= b.time)
                    return b.time > a.time ? Mathf.LerpUnclamped(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
            }
            return _keys[_keys.Count - 1].value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend, Fixed }

    /// <summary>Colour keys and alpha keys blended linearly; white and opaque when it has none.</summary>
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])_colorKeys.Clone(); set => _colorKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])_alphaKeys.Clone(); set => _alphaKeys = value.OrderBy(k => k.time).ToArray(); }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            float a = 1f;
            int n = _colorKeys.Length;
            if (n > 0)
            {
                int i = Upper(n, k => _colorKeys[k].time, time);
                if (i == 0) c = _colorKeys[0].color;
                else if (i == n) c = _colorKeys[n - 1].color;
                else c = mode == GradientMode.Fixed ? _colorKeys[i].color
                    : Color.Lerp(_colorKeys[i - 1].color, _colorKeys[i].color, Fraction(_colorKeys[i - 1].time, _colorKeys[i].time, time));
            }
            n = _alphaKeys.Length;
            if (n > 0)
            {
                int i = Upper(n, k => _alphaKeys[k].time, time);
                if (i == 0) a = _alphaKeys[0].alpha;
                else if (i == n) a = _alphaKeys[n - 1].alpha;
                else a = mode == GradientMode.Fixed ? _alphaKeys[i].alpha
                    : Mathf.Lerp(_alphaKeys[i - 1].alpha, _alphaKeys[i].alpha, Fraction(_alphaKeys[i - 1].time, _alphaKeys[i].time, time));
            }
            return new Color(c.r, c.g, c.b, a);
        }

        /// <summary>The index of the first key at or after t (0 when t is before all, n when after all).</summary>
        private static int Upper(int n, Func<int, float> timeOf, float t)
        {
            if (t <= timeOf(0)) return 0;
            for (int i = 1; i < n; i++) if (t <= timeOf(i)) return i;
            return n;
        }
        private static float Fraction(float t0, float t1, float t) => t1 > t0 ? (t - t0) / (t1 - t0) : 1f;
    }
}
