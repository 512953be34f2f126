using UnityEngine;

namespace Tobii.Gaming.Examples.GazePointData
{
    /// <summary>
    /// Provides a indicator when there's no eye tracking gaze detection for a period
    /// </summary>
    public class ShowNoGazeDetection : MonoBehaviour
    {
        public GameObject Indicator;

        // Update is called once per frame
        private void Update()
        {
            // Checked every frame, so the indicator follows tracking loss and recovery
            // immediately. Indicator must be assigned.
            if (!TobiiAPI.GetGazePoint().IsRecent())
            {
                ShowGraphic(true);
            }
            else
            {
                ShowGraphic(false);
            }
        }

        /// <summary>
        /// sets the visibility
        /// </summary>
        /// <param name="isVisible"></param>
        private void ShowGraphic(bool isVisible)
        {
            Indicator.SetActive(isVisible);
        }
    }
}
