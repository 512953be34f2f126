/*
 * Turns a row of on-screen strings into a playable guitar. Each entry of noteLoaps gets pointer
 * handlers that carry its index, and SetChordNotes fills one MIDI note number per string from a
 * chord name. Pointing at a string plays its number, raised by the transpose's key shift, through
 * the MIDI stream and shakes the matching entry of loaps. Leaving the string or releasing the
 * click stops the sounding note. Hover plays only when items does not require a click, and no
 * handler sounds anything until the sound font is loaded.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GuitarPlay
{
    /// <summary>
    /// NoteLoaps実装クラス
    /// </summary>
    public class NoteLoaps : MonoBehaviour
    {
        #region Assets
        [Header("Assets")]
        [SerializeField]
        GuitarPlayDirector guitarPlayDirector;
        [SerializeField]
        MidiStreamManager midiStreamManager;
        [SerializeField]
        SoundFontManager soundFontManager;
        /// <summary>
        /// noteLoaps and loaps are paired by index, and the same index picks from
        /// _chordNoteNumbers, which holds six numbers for every chord shown, so string indexes must
        /// stay below six.
        /// </summary>
        [SerializeField]
        GameObject[] noteLoaps;
        [SerializeField]
        GameObject[] loaps;
        [SerializeField]
        Transpose transpose;
        [SerializeField]
        Items items;
        #endregion
        #region Parameters
        /// <summary>
        /// Semitones per transpose step: PlayNote adds deltaKey * changeKeyLength, so with 12 a
        /// deltaKey of 1 raises every string an octave.
        /// </summary>
        [Header("Parameter")]
        public int changeKeyLength = 12;
        #endregion
        #region Members
        readonly string[] _notes = new string[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        /// <summary>
        /// Semitone offsets of the six strings from the root, lowest string first, with the root
        /// itself as the 0 entry; the keys are the suffixes allowed after a root.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<string, int[]> _chordNoteDiffs = new System.Collections.Generic.Dictionary<string, int[]>
        { 
            {"", new int[]{-5, 0, 4,7,12,16}},
            {"m", new int[]{-5, 0, 7,12,15,19}},
            {"7", new int[]{-8,0, 4,10,12,16 }},
            {"m7", new int[]{ -5, 0, 7,10,15,19 }},
            {"dim", new int[]{ -6, 0, 6,9,15,18 }},
            {"6", new int[]{-8, 0, 4, 9,12,16 }},
            {"m6", new int[]{ -5, 0, 3, 9,12,19 }},
            {"sus4", new int[]{ -5, 0, 5, 7,12,17 }},
            {"7sus4", new int[]{ -5, 0, 5,10,12,17 }},
        };
        /// <summary>
        /// Added to the root's index in _notes, so a C root's 0 offset lands on 48 and a B root's
        /// on 59.
        /// </summary>
        readonly int _defaultBaseKeyNumber = 48;
        /// <summary>
        /// Filled by SetChordNotes and read by PlayNote; Start fills it before any handler exists.
        /// </summary>
        int[] _chordNoteNumbers;
        #endregion

        /// <summary>
        /// 始まり
        /// </summary>
        void Start()
        {
            // Must run before MakeNoteLoap adds the handlers, because PlayNote reads
            // _chordNoteNumbers; "G" gives root index 7 and numbers 50, 55, 59, 62, 67, 71.
            SetChordNotes("G");
            MakeNoteLoap();
        }

        /// <summary>
        /// ノートラップにイベントを付加
        /// </summary>
        void MakeNoteLoap()
        {

            for (var no = 0; no < noteLoaps.Length; no++)
            {
                noteLoaps[no].AddComponent<EventTrigger>();
                var trigger = noteLoaps[no].GetComponent<EventTrigger>();
                // A fresh copy per pass: the lambdas below capture it, so each string's handlers
                // keep their own index instead of sharing the loop counter, which ends at
                // noteLoaps.Length.
                var loapNumber = no;
                var entryPointerEnter = new EventTrigger.Entry()
                {
                    eventID = EventTriggerType.PointerEnter
                };
                entryPointerEnter.callback.AddListener((eventData) => { OnPointerEntered(loapNumber); });
                trigger.triggers.Add(entryPointerEnter);
                var entryPointerExit = new EventTrigger.Entry()
                {
                    eventID = EventTriggerType.PointerExit
                };
                entryPointerExit.callback.AddListener((eventData) => { OnPointerExited(); });
                trigger.triggers.Add(entryPointerExit);
                var entryPointerDown = new EventTrigger.Entry()
                {
                    eventID = EventTriggerType.PointerDown
                };
                entryPointerDown.callback.AddListener((eventData) => { OnPointerDowned(loapNumber); });
                trigger.triggers.Add(entryPointerDown);
                var entryPointerUp = new EventTrigger.Entry()
                {
                    eventID = EventTriggerType.PointerUp
                };
                entryPointerUp.callback.AddListener((eventData) => { OnPointerUped(); });
                trigger.triggers.Add(entryPointerUp);
            }
        }

        /// <summary>
        /// コード上の音を取得
        /// </summary>
        public void SetChordNotes(string chordName)
        {
            int[] chordNoteDiffs;
            string key;
            // A slash bass is left out: "C/E" plays as C.
            chordName = chordName.Split('/')[0];
            // A '#' or 'b' anywhere marks a two-character root, and the rest must be a key of
            // _chordNoteDiffs or the dictionary lookup throws KeyNotFoundException; "Am" takes the
            // other branch, with root "A" and suffix "m".
            if (chordName.Contains("#") || chordName.Contains("b"))
            {
                if (chordName.Length > 2)
                {
                    chordNoteDiffs = _chordNoteDiffs[chordName[2..]];
                    key = chordName[..2];
                }
                else
                {
                    chordNoteDiffs = _chordNoteDiffs[""];
                    key = chordName;
                }
            }
            else
            {
                if (chordName.Length > 1)
                {
                    chordNoteDiffs = _chordNoteDiffs[chordName[1..]];
                    key = chordName[..1];
                }
                else
                {
                    chordNoteDiffs = _chordNoteDiffs[""];
                    key = chordName;
                }
            }
            _chordNoteNumbers = new int[chordNoteDiffs.Length];
            // A flat root is the sharp below its letter: "Bb" is "A#".
            if (key.EndsWith("b")) key = _notes[(_notes.FindIndex(key[..1]) + 11) % 12];
            var index = _notes.FindIndex(key);
            for (var no = 0; no < chordNoteDiffs.Length; no++)
            {
                // Example "Am": index 9 plus 48 is 57, and the offsets give 52, 57, 64, 69, 72,
                // 76.
                _chordNoteNumbers[no] = index + chordNoteDiffs[no] + _defaultBaseKeyNumber;
            }
        }

        /// <summary>
        /// 全ノートラップのインタラクティブを切り替え
        /// </summary>
        public void SetAllNotesInteractive(bool isInteractive)
        {
            foreach (var note in _notes)
            {
                foreach (var obj in noteLoaps)
                {
                    // Only the event triggers are switched, so a disabled string ignores hover and
                    // click but keeps its look.
                    obj.GetComponent<EventTrigger>().enabled = isInteractive;
                }
            }
        }

        /// <summary>
        /// 音を鳴らす
        /// </summary>
        void PlayNote(int loapNumber)
        {
            // The shift is applied at play time and never stored, so a change to
            // transpose.deltaKey affects the next note without resetting the chord; string 57 with
            // deltaKey -1 plays 45.
            var value = _chordNoteNumbers[loapNumber] + (transpose.deltaKey * changeKeyLength);
            midiStreamManager.PlayNote(value, midiStreamManager.streamChannel, -1, 100, 0);
            // Restarts the shake of the string drawn at the same index.
            loaps[loapNumber].GetComponent<PerlinNoiseShaker>().Init();
        }

        /// <summary>
        /// 音符に乗った
        /// </summary>
        void OnPointerEntered(int loapNumber)
        {
            // The previous hover note is ended before the next one starts when the pointer slides
            // from string to string.
            OnPointerExited();
            if (!items.isClickOnlyPlayable && soundFontManager.GetIsSoundFontLoaded())
            {
                PlayNote(loapNumber);
            }
        }

        /// <summary>
        /// 音符に乗っていた音符から外れた
        /// </summary>
        void OnPointerExited()
        {
            // In click-only mode leaving a string does not stop the note; OnPointerUped does that
            // instead. StopNote is called only while GetMptkEvent() returns an event.
            if (!items.isClickOnlyPlayable && soundFontManager.GetIsSoundFontLoaded() && midiStreamManager.GetMptkEvent() != null)
            {
                midiStreamManager.StopNote();
            }
        }

        /// <summary>
        /// 音符をクリックした（押した）
        /// </summary>
        void OnPointerDowned(int loapNumber)
        {
            // A click plays in both modes, and any sounding note is stopped first.
            OnPointerUped();
            if (soundFontManager.GetIsSoundFontLoaded())
            {
                PlayNote(loapNumber);
            }
        }

        /// <summary>
        /// 音符から手が離れた
        /// </summary>
        void OnPointerUped()
        {
            // Unlike OnPointerExited this ignores isClickOnlyPlayable, so a release stops the note
            // in either mode.
            if (soundFontManager.GetIsSoundFontLoaded() && midiStreamManager.GetMptkEvent() != null)
            {
                midiStreamManager.StopNote();
            }
        }
    }
}
