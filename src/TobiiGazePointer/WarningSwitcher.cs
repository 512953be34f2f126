/*
 * Shows or hides the no-gaze-tracked indicator according to a warning toggle; the value is saved
 * to the settings file on change and restored in Start.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace TobiiGazePointer
{
    public class WarningSwitcher : MonoBehaviour
    {
        [Header("Asset")]
        [SerializeField]
        private Toggle warningToggle;

        [SerializeField]
        private GameObject noGazeTrackedIndicator;

        private void Start()
        {
            // 警告スイッチを復元
            bool isWarning;
            try
            {
                isWarning = ES3.Load<bool>("isWarning", "Settings.es3");
            }
            catch
            {
                // Any load failure, such as a missing key or file on first run, falls back to
                // showing the warning.
                isWarning = true;
            }

            warningToggle.isOn = isWarning;
            noGazeTrackedIndicator.SetActive(isWarning);
        }
        /// <summary>
        /// 警告の切り替え
        /// </summary>
        /// <param name="isWarning">トグルの新しい値</param>
        public void OnIsWarningValueChanged(bool isWarning)
        {
            // The indicator changes at once, and a failed save only logs a warning.
            noGazeTrackedIndicator.SetActive(isWarning);

            // 引数をセーブ
            try
            {
                ES3.Save("isWarning", isWarning, "Settings.es3");
            }
            catch (IOException e)
            {
                Debug.LogWarning(e.Message);
            }
        }
    }
}
