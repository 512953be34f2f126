/*
 * Shows a title and artist line on a panel. Init sets the text, and InOut toggles the panel's
 * visibility, then toggles it back after viewTime seconds through a DOTween delayed call.
 */
using DG.Tweening;
using Panels;
using TMPro;
using UnityEngine;

namespace MusicInfo
{
    public class MusicInfo : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private Panel mainPanel;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI artistText;
        
        [Header("Parameter")]
        public float viewTime = 5.0f;

        public void Init(string title, string artists)
        {
            titleText.text = title;
            artistText.text = artists;
        }

        public void InOut()
        {
            #region Animation

            // Toggles rather than forces showing, so if the panel is already visible, it hides
            // first and reappears after viewTime.
            mainPanel.SetVisible(!mainPanel.isShowing);
            // SetLink kills the pending call if the panel's GameObject is destroyed.
            DOVirtual.DelayedCall(viewTime, () =>
            {
                mainPanel.SetVisible(!mainPanel.isShowing);
            }).SetLink(mainPanel.gameObject);

            #endregion
        }
    }
}
