/*
 * Shows and hides a pattern list through two Panels in a fixed order. Showing first shows the
 * cover panel. When the cover reports it has shown, the list panel is shown, and once the list has
 * shown, this object's CanvasGroup becomes interactable. Hiding stops playback on the director,
 * cuts interaction at once and hides the list; when the list reports it is hidden, the cover is
 * hidden too. A clicked list row passes its position to the director, which loads that pattern.
 */
using UnityEngine;
using UnityEngine.UI;
using Panels;
using AudioManager;

namespace RhythmMachine
{
    [RequireComponent(typeof(CanvasGroup))]
    public class PatternListPanel : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField]
        private Panel patternListPanel;
        [SerializeField]
        private Panel coverPanel;
        [SerializeField]
        private RhythmMachineDirector rhythmMachineDirector;

        private CanvasGroup _canvasGroup;

        void Start()
        {
            coverPanel.onDidShow += CoverPanel_onDidShow;
            patternListPanel.onDidHide += Panels_onDidHide;
            patternListPanel.onDidShow += Panels_onDidShow;

            _canvasGroup = this.GetComponent<CanvasGroup>();
            // Starts non-interactive so the list can't be clicked before its show has finished;
            // Panels_onDidShow turns interaction on.
            _canvasGroup.interactable = false;
        }

        private void Panels_onDidShow(Panel panel)
        {
            _canvasGroup.interactable = true;
        }

        private void Panels_onDidHide(Panel obj)
        {
            coverPanel.SetVisible(false);
        }

        private void CoverPanel_onDidShow(Panel obj)
        {
            patternListPanel.SetVisible(true);
        }

        public void SetVisible(bool visible)
        {
            if (visible)
            {
                coverPanel.SetVisible(true);
            }
            else
            {
                rhythmMachineDirector.StopPlayback();
                // Interaction is cut before the hide starts, so clicks made while the list is
                // still hiding are ignored.
                _canvasGroup.interactable = false;
                patternListPanel.SetVisible(false);
            }
        }

        public void OnPlayListClicked(int position)
        {
            print("PatternListPanel OnPlayListClicked: " + position);
            AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
            rhythmMachineDirector.OnPatternListLoaded(position);
        }

        public void OnButtonClicked(Button button)
        {
            // Only a button named exactly CloseButton is handled; any other button passed here
            // does nothing.
            if (button.name == "CloseButton")
            {
                AudioManager.SEManager.Instance.Play("SE/Cancel4");
                SetVisible(false);

            }
        }

        void OnDisable()
        {
            coverPanel.onDidShow -= CoverPanel_onDidShow;
            patternListPanel.onDidHide -= Panels_onDidHide;
            patternListPanel.onDidShow -= Panels_onDidShow;
        }
    }
}
