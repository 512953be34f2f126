/*
 * Forwards pointer presses on this object to the assigned EditDialog as start and stop calls for
 * sequence playback, and does nothing when no dialog is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ChordSequencer
{
    /// <summary>
    /// 専用参照でEditDialogを直接呼ぶ（Buttonなし版）
    /// </summary>
    public class SequencePressHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField] private EditDialog dialog;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (dialog != null) dialog.OnPlaySequenceDown();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (dialog != null) dialog.OnPlaySequenceUp();
        }

        /// <summary>
        /// Leaving the object while it is pressed sends the same stop call as releasing it, so
        /// playback does not stay on after the pointer slides off.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (dialog != null) dialog.OnPlaySequenceUp();
        }
    }
}
