// Stand-in for Unity's Input System package: Keyboard, Mouse and Pointer whose state the
// console player (or a test) sets between frames; "this frame" means the next frame that runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class InputControl { }

    public class ButtonControl : InputControl
    {
        private int _pressedFrame = -1, _releasedFrame = -1;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => _releasedFrame == Time.frameCount;
        /// <summary>Sets the button for the next frame that runs.</summary>
        public void SetPressed(bool pressed)
        {
            if (pressed == isPressed) return;
            isPressed = pressed;
            if (pressed) _pressedFrame = Time.frameCount + 1; else _releasedFrame = Time.frameCount + 1;
        }
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class InputDevice
    {
    }

    public class Pointer : InputDevice
    {
        /// <summary>
        /// Unity's Pointer.current is the most recently used pointer device of any kind, such as a
        /// pen or touchscreen. This stub always gives the mouse.
        /// </summary>
        public static Pointer current => Mouse.current;
        public Vector2Control position { get; } = new Vector2Control();
        /// <summary>
        /// Unity also resets delta to zero on frames without movement.
        /// </summary>
        public Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl press { get; } = new ButtonControl();
        /// <summary>Moves the pointer; delta holds the move until the next move.</summary>
        public void MoveTo(Vector2 p) { delta.value = p - position.value; position.value = p; }
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get; private set; } = new Mouse();
        public ButtonControl leftButton => press;
        /// <summary>
        /// Unity resets scroll to zero each frame. Here the value given to SetScroll stays until it
        /// is set again.
        /// </summary>
        public Vector2Control scroll { get; } = new Vector2Control();
        public void WarpCursorPosition(Vector2 p) => MoveTo(p);
        public void SetScroll(Vector2 s) => scroll.value = s;
        public static void ResetState() => current = new Mouse();
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; } = new Keyboard();
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();
        public KeyControl this[Key key]
        {
            get
            {
                if (!_keys.TryGetValue(key, out var k)) _keys[key] = k = new KeyControl { keyCode = key };
                return k;
            }
        }
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public static void ResetState() => current = new Keyboard();
    }
}
