/*
 * Keeps a single persistent copy of this object: the first Awake claims the static Instance,
 * detaches to the hierarchy root because DontDestroyOnLoad only applies to root objects, and
 * survives scene loads, while any later copy destroys itself.
 */
using UnityEngine;

namespace ReturnSystem
{
    public class DontDestroySingleObject : MonoBehaviour
    {
        public static DontDestroySingleObject Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // ヒエラルキーのルートに移動
            transform.SetParent(null);

            // 永続化
            DontDestroyOnLoad(gameObject);
        }
    }
}
