/*
 * On each scene load, assigns the current main camera as the world camera of this object's Canvas,
 * skipping if either is missing; OnDestroy removes the handler again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TobiiGazePointer
{
    public class SetMainCamToCanvas : MonoBehaviour
    {
        private void Awake()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (this && GetComponent<Canvas>() != null && Camera.main != null)
                GetComponent<Canvas>().worldCamera = Camera.main;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
