/*
 * Starts background music once, through the shared BGMManager instance, when the scene begins.
 */
using UnityEngine;

namespace AudioManager
{
    public class DemoDirector : MonoBehaviour
    { 
        private void Start()
        {
            SingletonMonoBehaviour<BGMManager>.Instance.Play("BGM/maou_bgm_acoustic41",1.0f, 0.0f, 1.0f, true);
        }
    }
}
