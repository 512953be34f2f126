/*
 * Logs each file name it is handed to the Unity console.
 */
using UnityEngine;

namespace NameManager
{
    public class DemoDirector : MonoBehaviour
    {
        public void OnFileNameChanged(string fileName)
        {
            Debug.Log("FileName => " + fileName);
        }
    }
}
