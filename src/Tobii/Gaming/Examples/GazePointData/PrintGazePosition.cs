using UnityEngine;
using TMPro;

namespace Tobii.Gaming.Examples.GazePointData
{
    /// <summary>
    /// Shows the current gaze point's screen coordinates while printGazePositionEnable is set.
    /// </summary>
    public class PrintGazePosition : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private TextMeshProUGUI xCoordText;
        [SerializeField] private TextMeshProUGUI yCoordText;

        [Header("Parameter")]
        public bool printGazePositionEnable;

        // Update is called once per frame
        private void Update()
        {
            // Disabled, the texts are cleared so no stale position is left on screen.
            if (!printGazePositionEnable)
            {
                xCoordText.text = "";
                yCoordText.text = "";
                return;
            }

            // Without a recent gaze sample there is no position to show.
            var gazePoint = TobiiAPI.GetGazePoint();
            if (!gazePoint.IsRecent())
            {
                xCoordText.text = "x: -";
                yCoordText.text = "y: -";
                return;
            }

            xCoordText.text = "x: " + Mathf.RoundToInt(gazePoint.Screen.x);
            yCoordText.text = "y: " + Mathf.RoundToInt(gazePoint.Screen.y);
        }
    }
}
