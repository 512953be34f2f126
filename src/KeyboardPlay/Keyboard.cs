/*
 * Builds an on-screen note keyboard from this object's child buttons and plays notes through the
 * MIDI stream while a button is held. Start records every button and its original label text.
 * MakeKeyboard needs those arrays, so it has to run after Start; it relabels the buttons for an
 * octave shift and wires pointer-down and pointer-up handlers. A press looks up the original label
 * in the palette, adds the shift times changeKeyLength, and plays that note. Presses and releases
 * do nothing until the sound font manager reports the font as loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace KeyboardPlay
{
    public class Keyboard : MonoBehaviour
    {
        [Header("Assets")] 
        [SerializeField] private MidiStreamManager midiStreamManager;
        [SerializeField] private KeyboardPlayDirector keyboardPlayDirector;
        [SerializeField] private SoundFontManager soundFontManager;

        [Header("Parameter")]
        public int changeKeyLength = 12;
        
        /// <summary>
        /// Keys are the original button labels, so every button's text must match one of these
        /// entries exactly, or the lookup in OnPointerDowned throws.
        /// </summary>
        private readonly Dictionary<string, int> _notePalettes = new()
        {
            {"C4", 48},
            {"C#4", 49},
            {"D4", 50},
            {"D#4", 51},
            {"E4", 52},
            {"F4", 53},
            {"F#4", 54},
            {"G4", 55},
            {"G#4", 56},
            {"A4", 57},
            {"A#4", 58},
            {"B4", 59},
            {"C5", 60},
            {"C#5", 61},
            {"D5", 62},
            {"D#5", 63},
            {"E5", 64},
            {"F5", 65},
            {"F#5", 66},
            {"G5", 67},
            {"G#5", 68},
            {"A5", 69},
            {"A#5", 70},
            {"B5", 71},
            {"C6", 72},
        };

        private Button[] _noteButtons;
        private string[] _noteButtonTexts;
        private int _deltaKey;
        
        private void Start()
        {
            // キーボードのボタンを取得する
            _noteButtons = new Button[_notePalettes.Count];
            // Both arrays are sized to the palette's 25 entries, so there can be no more child
            // buttons than that.
            _noteButtonTexts = new string[_notePalettes.Count];
            var buttons = transform.EnumChildrenRecursive().Where(child => child.GetComponent<Button>()).ToArray();
            for (int i = 0; i < buttons.Length; i++)
            {
                var button = buttons[i].GetComponent<Button>();
                _noteButtons[i] = button;
                // The unshifted label is kept so each MakeKeyboard call starts from it: two calls
                // with deltaKey 1 both give "C5" for a "C4" button, never "C6".
                _noteButtonTexts[i] = button.GetComponentInChildren<TextMeshProUGUI>().text;
            }
        }
        
        public void MakeKeyboard(int deltaKey)
        {
            _deltaKey = deltaKey;
            for (int i = 0; i < _noteButtons.Length; i++)
            {
                var key = Regex.Replace(_noteButtonTexts[i], "[0-9]", "");
                // The letters and sharp come from removing the digits, and the octave from keeping
                // only the digits: "C#4" with deltaKey -1 gives "C#" and 3, so the label becomes
                // "C#3".
                var value = int.Parse(Regex.Replace(_noteButtonTexts[i], "[^0-9]", "")) + deltaKey;
                _noteButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = key + value;
                
                // A later call replaces the entries of the trigger an earlier call added, so a
                // press plays once.
                var eventTrigger = _noteButtons[i].GetComponent<EventTrigger>();
                if (eventTrigger == null) eventTrigger = _noteButtons[i].gameObject.AddComponent<EventTrigger>();
                eventTrigger.triggers.Clear();

                // The handler captures the original label, not the shifted one, and the shift is
                // applied later from _deltaKey when the note number is computed.
                var noteButtonText = _noteButtonTexts[i];
                var pointerDownEntry =
                    new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
                pointerDownEntry.callback.AddListener((data) =>
                {
                    OnPointerDowned(noteButtonText);
                });
                eventTrigger.triggers.Add(pointerDownEntry);
                
                var pointerUpEntry =
                    new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
                pointerUpEntry.callback.AddListener((data) =>
                {
                    OnPointerUped();
                });
                eventTrigger.triggers.Add(pointerUpEntry);
            }
        }

        private void OnPointerDowned(string note)
        {
            if (soundFontManager.GetIsSoundFontLoaded())
            {
                // Any note still sounding is stopped before the new one starts.
                OnPointerUped();
                // For example, "A4" maps to 57; with _deltaKey 1 and changeKeyLength 12 this gives
                // 57 + 12 = 69.
                var noteNo = _notePalettes[note] + _deltaKey * changeKeyLength;
                midiStreamManager.PlayNote(noteNo, midiStreamManager.GetStreamChannel());
            }
        }
        private void OnPointerUped()
        {
            // Stopping is skipped when the stream holds no current event.
            if (soundFontManager.GetIsSoundFontLoaded() && midiStreamManager.GetMptkEvent() != null)
            {
                midiStreamManager.StopNote();
            }
        }
    }
}
