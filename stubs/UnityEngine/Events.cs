// Stand-in for UnityEngine.Events: UnityEvent and UnityAction with their listeners. A scene
// composition's AddListener plays the part of a listener wired in the Inspector.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CloneFor(Dictionary<object, object> map);
    }

    public abstract class UnityEventOf<TAction> : UnityEventBase where TAction : Delegate
    {
        protected List<TAction> listeners = new List<TAction>();
        public void AddListener(TAction call) => listeners.Add(call);
        public void RemoveListener(TAction call) => listeners.Remove(call);
        internal override UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventOf<TAction>)MemberwiseClone();
            copy.listeners = new List<TAction>(listeners);
            // As Unity's persistent listeners: one wired to an object inside the copied tree calls its copy.
            for (int i = 0; i < copy.listeners.Count; i++)
                if (copy.listeners[i].Target is UnityEngine.Object o && map.TryGetValue(o, out var m))
                    copy.listeners[i] = (TAction)Delegate.CreateDelegate(typeof(TAction), m, copy.listeners[i].Method);
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventOf<UnityAction>
    {
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventOf<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventOf<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in listeners.ToArray()) l(arg0, arg1); }
    }
}
