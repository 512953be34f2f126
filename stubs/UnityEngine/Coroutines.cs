// Stand-in for Unity's coroutines and yield instructions, stepped once a frame by Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
        /// <summary>
        /// realtimeSinceStartup moves only by one fixed frame per Step, so this wait ends after a
        /// whole number of simulated frames, not after wall-clock time as in Unity.
        /// </summary>
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;
        protected void Complete() { isDone = true; completed?.Invoke(this); }
        /// <summary>Waits in real time, up to a frame's length, for an operation that runs in real time.</summary>
        internal virtual void WaitFrame() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly MonoBehaviour _owner;
        private object _waiting;
        private float _waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        private bool Waiting()
        {
            switch (_waiting)
            {
                case null: return false;
                case WaitForSeconds _: return Time.time < _waitUntil;
                case Coroutine c: return !c.done;
                case AsyncOperation op: if (!op.isDone) op.WaitFrame(); return !op.isDone;
                default: return false;
            }
        }

        /// <summary>Runs the routine until its next yield, unless what it waits for is not over.</summary>
        internal void Step()
        {
            if (done) return;
            if (Waiting()) return;
            _waiting = null;
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved) { _stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                if (y is WaitForSeconds w) { _waitUntil = Time.time + w.seconds; _waiting = w; }
                else if (y is Coroutine || y is AsyncOperation) _waiting = y;
                if (Waiting() || y == null || y is YieldInstruction) return;
                return;
            }
            done = true;
        }
    }
}
