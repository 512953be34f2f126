/*
 * Builds a screenshot file name from the active scene's name, a fixed stage number of 1 and the
 * local time as yyyyMMddHHmmss, then asks ShortcutManager to save the image under that name.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HelpSystem {
    /// <summary>
    /// デモ映像用の撮影補助システム
    /// </summary>
    public class DemoDirector : MonoBehaviour {

        [Header("Assets")]
        [SerializeField] private ShortcutManager shortcutManager;

        public void OnScreenshoted() {
            DateTime now = DateTime.Now;
            string date = now.ToString("yyyyMMddHHmmss");
            int stageNumber = 1;

            string fileName = $"{SceneManager.GetActiveScene().name}_stage{stageNumber}_{date}";
            shortcutManager.TakeScreenshot("MY_DATA/jalvetor", fileName);
        }
    }
}
