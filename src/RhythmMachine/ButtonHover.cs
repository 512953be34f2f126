/*
 * Forwards pointer enter and exit events on a Button's GameObject to the onHover and onExit
 * delegates, passing the Button cached in Awake so that one handler can serve many buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Assertions;
using System;

namespace RhythmMachine
{
    public class ButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Action<Button> onHover;
        public Action<Button> onExit;
        private Button _button;

        void Awake()
        {
            _button = GetComponent<Button>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            onHover?.Invoke(_button);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onExit?.Invoke(_button);
        }
    }
}
