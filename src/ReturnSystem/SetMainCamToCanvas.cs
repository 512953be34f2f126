/*
 * After every scene load, this points its Canvas at the new scene's main camera when both exist.
 * OnDestroy removes the subscription that Awake adds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ReturnSystem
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
            {
                GetComponent<Canvas>().worldCamera = Camera.main;
            }
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
