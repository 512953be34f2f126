/*
 * Resolves Instance lazily: the first access searches the scene for objects of type T, caches the
 * first one returned and runs its InitIfNeeded. If none exists it logs an error and returns null,
 * and the next access searches again. Awake on each instance reads Instance, so any component that
 * is not the cached one logs a duplicate error.
 */
using UnityEngine;

namespace AudioManager
{
    public class SingletonMonoBehaviour<T> : MonoBehaviourWithInit where T : MonoBehaviourWithInit
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    T[] instances = FindObjectsByType<T>();
                    if (instances is { Length: > 0 })
                    {
                        _instance = instances[0];
                    }
                    else
                    {
                        _instance = null;
                    }

                    if (_instance == null)
                    {
                        Debug.LogError($"{typeof(T)} is nothing");
                    }
                    else
                    {
                        _instance.InitIfNeeded();
                    }
                }

                return _instance;
            }
        }

        protected override void Awake()
        {
            if (this != Instance)
            {
                Debug.LogError($"{typeof(T)} is duplicated");
            }
        }
    }
}
