/*
 * Routes clicks from the theremin's panel buttons to the controller, choosing the action by the
 * clicked button's GameObject name and playing a sound effect. The range and base-note buttons
 * only forward the call. The power and rotation buttons use the state the controller returns both
 * to choose a sound and to pick their new icon sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MultiTheremin
{
    public class ThereminPanel : MonoBehaviour
    {
        [SerializeField] private ThereminController thereminController;
        [SerializeField] private Button powerButton;
        [SerializeField] private Sprite[] powerIcons;
        [SerializeField] private Button rotationButton;
        [SerializeField] private Sprite[] rotationIcons;

        public void OnButtonClicked(Button button)
        {

            // Matching is on the exact object name, so a renamed button falls to the default case
            // and does nothing.
            switch (button.name)
            {
                // 「上下拡大・縮小ボタン」の操作
                case "ExpandDownButton":
                    AudioManager.SEManager.Instance.Play("SE/Cutter(Click)");
                    thereminController.RangePlus();
                    break;
                case "ExpandUpButton":
                    AudioManager.SEManager.Instance.Play("SE/Cutter(Click)");
                    thereminController.RangeMinus();
                    break;

                // 「高さ移動ボタン」の操作
                case "LiftDownButton":
                    AudioManager.SEManager.Instance.Play("SE/Cutter(Click)");
                    thereminController.BaseNoteMinusSemitone();
                    break;
                case "LiftUpButton":
                    AudioManager.SEManager.Instance.Play("SE/Cutter(Click)");
                    thereminController.BaseNotePlusSemitone();
                    break;

                // 「電源ボタン」の操作
                case "PowerButton":
                    // The returned state indexes powerIcons directly, so the array needs a sprite
                    // for every state returned; state 0 plays the cancel sound.
                    int powerState = thereminController.ToggleHarmony();
                    if (powerState == 0)
                    {
                        AudioManager.SEManager.Instance.Play("SE/Cancel4");
                    }
                    else
                    {
                        AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
                    }
                    powerButton.GetComponent<Image>().sprite = powerIcons[powerState];
                    break;

                // 「回転ボタン」の操作
                case "RotationButton":
                    AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
                    // As with power, the returned state is used as an index into rotationIcons.
                    var axisState = thereminController.ToggleAxisSwapAndGetState();
                    rotationButton.GetComponent<Image>().sprite = rotationIcons[axisState];
                    break;
                default:
                    break;
            }
        }
    }
}
