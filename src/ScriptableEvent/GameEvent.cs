using System;
using System.Collections.Generic;
using UnityEngine;

namespace ScriptableEvent
{
    /// <summary>
    /// An event asset shared by the objects of a scene. Raise calls every registered listener in
    /// the order they registered, as the listener components of a scene are called.
    /// </summary>
    public class GameEvent : ScriptableObject
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void Raise()
        {
            foreach (var listener in _listeners.ToArray()) listener();
        }

        public void RegisterListener(Action listener) => _listeners.Add(listener);
        public void UnregisterListener(Action listener) => _listeners.Remove(listener);
    }

    /// <summary>An event asset that hands a value to its listeners.</summary>
    public class GameEventWithValue<T> : ScriptableObject
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void Raise(T value)
        {
            foreach (var listener in _listeners.ToArray()) listener(value);
        }

        public void RegisterListener(Action<T> listener) => _listeners.Add(listener);
        public void UnregisterListener(Action<T> listener) => _listeners.Remove(listener);
    }

    public class GameEventWithInt : GameEventWithValue<int> { }
    public class GameEventWithFloat : GameEventWithValue<float> { }
    public class GameEventWithBool : GameEventWithValue<bool> { }
    public class GameEventWithString : GameEventWithValue<string> { }
}
