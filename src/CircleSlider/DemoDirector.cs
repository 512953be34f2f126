/*
 * Handles button click events by logging a message only for the button named DwellButton.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CircleSlider
{
    public class DemoDirector : MonoBehaviour
    {
        public void OnButtonClicked(Button button)
        {
            if (button.name == "DwellButton")
            {
                Debug.Log("Dwell Button Pushed.");
            }
        }
    }
}
