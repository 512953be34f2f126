// Stand-in for DOTween's core (DG.Tweening): Tween/Tweener, their settings (SetEase, SetDelay,
// SetLoops, SetLink, SetId, SetUpdate, OnComplete), the DOTween statics (Kill, KillAll) and the
// update that advances every tween once a frame in the Unity stand-in's loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Internal;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum LinkBehaviour { KillOnDestroy, KillOnDisable, PauseOnDisable }

    /// <summary>A running animation: delay, loops, ease, link and callbacks; the value work is the Tweener's.</summary>
    public abstract class Tween
    {
        public object id;
        public object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled;
        internal GameObject link;
        internal LinkBehaviour linkBehaviour;
        internal TweenCallback onComplete;
        internal bool active = true;

        private float _delayLeft = -1f;
        private bool _started;
        private float _elapsed;
        private int _completedLoops;

        /// <summary>Captures the start value when the tween really begins (after its delay).</summary>
        internal abstract void Startup();
        /// <summary>Sets the target to the eased position (0 = start, 1 = end).</summary>
        internal abstract void Apply(float position);
        /// <summary>Moves start and end on by one loop's change (LoopType.Incremental).</summary>
        internal abstract void Increment();
        /// <summary>Work of the tween itself at its end, before OnComplete (DOVirtual.DelayedCall).</summary>
        internal virtual void Finished() { }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { Complete(); return; }
            active = false;
        }

        /// <summary>Jumps to the end value and calls OnComplete.</summary>
        public void Complete()
        {
            if (!active) return;
            if (!_started) { _started = true; Startup(); }
            _completedLoops = loops < 0 ? 1 : loops;
            End();
        }

        private bool TargetGone => target is UnityEngine.Object o && o == null;

        private void End()
        {
            active = false;
            if (TargetGone) return;
            Apply(loopType == LoopType.Yoyo && _completedLoops % 2 == 0 ? 0f : 1f);
            TweenManager.Call(Finished);
            if (onComplete != null) TweenManager.Call(() => onComplete());
        }

        internal void Advance(float dt)
        {
            if (_delayLeft < 0f) _delayLeft = delay;
            if (_delayLeft > 0f)
            {
                _delayLeft -= dt;
                if (_delayLeft > TweenManager.Epsilon) return;
                dt = -_delayLeft;
                _delayLeft = 0f;
            }
            if (TargetGone) { active = false; return; }
            if (!_started) { _started = true; Startup(); }
            _elapsed += dt;
            while (_elapsed >= duration - TweenManager.Epsilon)
            {
                _completedLoops++;
                if (loops >= 0 && _completedLoops >= loops) { End(); return; }
                _elapsed = Math.Max(0f, _elapsed - duration);
                if (loopType == LoopType.Incremental) Increment();
                if (duration <= 0f) break;
            }
            float p = duration <= 0f ? 1f : _elapsed / duration;
            bool backward = loopType == LoopType.Yoyo && _completedLoops % 2 == 1;
            Apply(Evaluate(backward ? 1f - p : p));
        }

        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                default: return t;
            }
        }
    }

    /// <summary>A tween of a value: start read at startup, end given, set through the callbacks given.</summary>
    public class Tweener : Tween
    {
        private readonly Action _startup;
        private readonly Action<float> _apply;
        private readonly Action _increment;

        internal Tweener(object target, float duration, Action startup, Action<float> apply, Action increment)
        {
            this.target = target;
            this.duration = duration;
            _startup = startup; _apply = apply; _increment = increment;
            TweenManager.Add(this);
        }

        internal override void Startup() => _startup?.Invoke();
        internal override void Apply(float position) => _apply?.Invoke(position);
        internal override void Increment() => _increment?.Invoke();

        /// <summary>A tween of one float from its value at startup to end.</summary>
        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            float from = 0f, to = end;
            return new Tweener(target, duration,
                () => from = get(),
                p => set(p >= 1f ? to : p <= 0f ? from : from + (to - from) * p),
                () => { float d = to - from; from = to; to += d; });
        }
    }

    /// <summary>A callback after a delay (DOVirtual.DelayedCall).</summary>
    internal sealed class DelayedCallTween : Tweener
    {
        private readonly TweenCallback _callback;
        internal DelayedCallTween(float delay, TweenCallback callback) : base(null, delay, null, null, null) { _callback = callback; }
        internal override void Finished() => _callback?.Invoke();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = Math.Max(0f, delay); return t; }
        /// <summary>loops -1 is infinite.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }
        /// <summary>Ties the tween to a GameObject: killed when it is destroyed (or as the behaviour says).</summary>
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour = LinkBehaviour.KillOnDestroy) where T : Tween
        {
            t.link = gameObject; t.linkBehaviour = behaviour;
            return t;
        }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        /// <summary>true: unscaled time, so Time.timeScale 0 doesn't stop it.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class DOTween
    {
        /// <summary>Kills the tweens with this id or this target; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Active())
                if (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Active()) { t.Kill(complete); n++; }
            return n;
        }
    }

    /// <summary>Keeps the live tweens and advances them from the loop's OnFrame hook.</summary>
    internal static class TweenManager
    {
        internal const float Epsilon = 1e-5f;
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static bool _hooked;

        static TweenManager()
        {
            // Engine.Reset clears OnFrame, then calls ResetHooks: a new run starts with no tweens.
            Engine.ResetHooks += () => { _tweens.Clear(); _hooked = false; };
        }

        internal static void Add(Tween t)
        {
            if (!_hooked) { Engine.OnFrame += Update; _hooked = true; }
            _tweens.Add(t);
        }

        internal static List<Tween> Active() => _tweens.FindAll(t => t.active);

        private static void Update()
        {
            // Tweens made during this pass (in callbacks) start on the next frame.
            foreach (var t in _tweens.ToArray())
            {
                if (!t.active) continue;
                if (!(t.link is null))
                {
                    if (t.link == null) { t.active = false; continue; }
                    if (!t.link.activeInHierarchy)
                    {
                        if (t.linkBehaviour == LinkBehaviour.KillOnDisable) { t.active = false; continue; }
                        if (t.linkBehaviour == LinkBehaviour.PauseOnDisable) continue;
                    }
                }
                t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            _tweens.RemoveAll(t => !t.active);
        }

        /// <summary>Runs a tween callback; an error in it is logged and the loop goes on, as DOTween's safe mode does.</summary>
        internal static void Call(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e); }
        }
    }
}
