/*
 * Base component whose overridable Init runs once, on the first InitIfNeeded call; later calls
 * return early.
 */
using UnityEngine;

namespace AudioManager
{
    public class MonoBehaviourWithInit : MonoBehaviour
    {
        private bool _isInitialized;

        public void InitIfNeeded()
        {
            if (_isInitialized) return;

            Init();
            _isInitialized = true;
        }

        protected virtual void Init()
        {
        }

        protected virtual void Awake()
        {
        }
    }
}
