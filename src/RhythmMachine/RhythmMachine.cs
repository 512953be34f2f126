/*
 * Turns presses and hovers on rhythm buttons into drum notes, and presses and hovers on fill
 * buttons into fill playback on the director. It also swaps button sprites as the playing file
 * sends note on and off. The director supplies pad note numbers through SetPadNos. A button's
 * position in rhythmButtons is its index into that array and into both sprite arrays, so the
 * arrays must line up. Hover playback works only when click-only mode is off, and the last hovered
 * button is remembered so that staying on it does not retrigger.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RhythmMachine
{
    public class RhythmMachine : MonoBehaviour
    {
        [Header("Play Mode")]
        [SerializeField]
        private bool isClickOnlyPlayable = true;

        [Header("Assets")]
        [SerializeField]
        private RhythmMachineDirector rhythmMachineDirector;
        [SerializeField]
        private Button[] rhythmButtons;
        [SerializeField]
        private Sprite[] normalRhythmButtonSprites;
        [SerializeField]
        private Sprite[] glowRhythmButtonSprites;
        [SerializeField]
        private Button[] fillButtons;
        [SerializeField]
        private MidiStreamManager midiStreamManager;
        

        private int[] _padNos;
        private Button _lastRhythmHoverButton;
        private Button _lastFillHoverButton;

        void Start()
        {
            SetupHoverHandlers();
        }

        /// <summary>
        /// 各ボタンにマウスオーバー検知用のハンドラを設定
        /// </summary>
        private void SetupHoverHandlers()
        {
            foreach (Button rhythmButton in rhythmButtons)
            {
                if (rhythmButton == null) continue;

                // Reuses a ButtonHover already on the button or adds one, so each non-null button
                // has a hover source to subscribe to.
                if (!rhythmButton.TryGetComponent<ButtonHover>(out ButtonHover hover))
                {
                    hover = rhythmButton.gameObject.AddComponent<ButtonHover>();
                }
                // Removing before adding keeps each handler subscribed once even if this setup
                // runs again on the same component.
                hover.onHover -= OnRhythmButtonHover;
                hover.onHover += OnRhythmButtonHover;
                hover.onExit -= OnRhythmButtonExit;
                hover.onExit += OnRhythmButtonExit;
            }

            foreach (Button fillButton in fillButtons)
            {
                if (fillButton == null) continue;

                if (!fillButton.TryGetComponent<ButtonHover>(out ButtonHover hover))
                {
                    hover = fillButton.gameObject.AddComponent<ButtonHover>();
                }
                hover.onHover -= OnFillButtonHover;
                hover.onHover += OnFillButtonHover;
                hover.onExit -= OnFillButtonExit;
                hover.onExit += OnFillButtonExit;
            }
        }

        public void SetClickOnlyPlayable(bool isClickOnly)
        {
            isClickOnlyPlayable = isClickOnly;
            // Clearing the remembered buttons means that after switching back to hover mode, the
            // next enter on any button plays again.
            if (isClickOnly)
            {
                _lastRhythmHoverButton = null;
                _lastFillHoverButton = null;
            }
        }

        public void SetPadNos(int[] padNos)
        {
            _padNos = padNos;
        }

        public void OnFillButtonClicked(Button button)
        {
            // IndexOf gives -1 for a button not in fillButtons, and PlayFill ignores indices
            // outside its fill list.
            rhythmMachineDirector.PlayFill(System.Array.IndexOf(fillButtons, button));
        }

        public void OnRhythmButtonClicked(Button button)
        {
            PlayRhythmButton(button);
        }

        private void OnRhythmButtonHover(Button button)
        {
            if (isClickOnlyPlayable) return;
            // A repeated enter on the same button with no exit in between is ignored;
            // OnRhythmButtonExit clears the marker.
            if (_lastRhythmHoverButton == button) return;

            _lastRhythmHoverButton = button;
            PlayRhythmButton(button);
        }

        private void OnRhythmButtonExit(Button button)
        {
            if (_lastRhythmHoverButton == button)
            {
                _lastRhythmHoverButton = null;
            }
        }

        private void OnFillButtonHover(Button button)
        {
            if (isClickOnlyPlayable) return;
            if (_lastFillHoverButton == button) return;

            _lastFillHoverButton = button;
            int index = System.Array.IndexOf(fillButtons, button);
            if (index >= 0)
            {
                rhythmMachineDirector.PlayFill(index);
            }
        }

        private void OnFillButtonExit(Button button)
        {
            if (_lastFillHoverButton == button)
            {
                _lastFillHoverButton = null;
            }
        }

        private void PlayRhythmButton(Button button)
        {
            if (button == null) return;
            if (_padNos == null) return;

            int index = System.Array.IndexOf(rhythmButtons, button);
            // Example: with eight pad numbers, a button at index 8 or later plays nothing.
            if (index < 0 || index >= _padNos.Length) return;
            
            // Sends the pad's note on channel 9, the channel the director also sets as the melody
            // channel on the MIDI file manager.
            midiStreamManager.PlayNote(_padNos[index], 9, -1, 100);
         }

        public void OnFileNoteOn(int note)
        {
            if (_padNos == null) return;

            // Reverse lookup from note to button; if a note number appears twice in _padNos, only
            // the first matching button lights.
            int index = System.Array.IndexOf(_padNos, note);
            if (index >= 0 && index < rhythmButtons.Length)
            {
                rhythmButtons[index].image.sprite = glowRhythmButtonSprites[index];
            }
        }

        public void OnFileNoteOff(int note)
        {
            if (_padNos == null) return;

            int index = System.Array.IndexOf(_padNos, note);
            if (index >= 0 && index < rhythmButtons.Length)
            {
                rhythmButtons[index].image.sprite = normalRhythmButtonSprites[index];
            }
        }

    }
}
