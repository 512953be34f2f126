/*
 * On Start, calls the app info manager's Init when isBooted is false and SetAppInfo when it is
 * already true, then sets isBooted to true.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace AppInfoManager
{
    public class DemoDirector : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private AppInfoManager appInfoManager;

        public bool isBooted;

        private void Start()
        {
            if (!isBooted)
            {
                appInfoManager.Init();
            }
            else
            {
                appInfoManager.SetAppInfo();
            }

            isBooted = true;
        }
    }
}
