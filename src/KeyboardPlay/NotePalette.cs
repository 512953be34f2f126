/*
 * Drives an on-screen keyboard whose keys are this object's children. Init must run first: it
 * gives each key pointer handlers, groups the keys by note name across octaves 4 to 6, indexes
 * them by MIDI note number and works out the song's scale notes. Keys are tinted additively, blue
 * for scale notes and red for chord notes, and SetAllNotesInteractive clears those tints and
 * disables the keys before a new set is marked. Melody note numbers tint a key green and can show
 * its lamp. Pointer input plays the key's number, shifted by the transpose, through the MIDI
 * stream once the sound font is loaded.
 */
using HelpSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KeyboardPlay
{
    /// <summary>
    /// NotePalette実装クラス
    /// </summary>
    public class NotePalette : MonoBehaviour
    {
        #region Assets
        [Header("Assets")]
        [SerializeField]
        KeyboardPlayDirector keyboardPlayDirector;
        [SerializeField]
        MidiStreamManager midiStreamManager;
        [SerializeField]
        SoundFontManager soundFontManager;
        [SerializeField]
        Transpose transpose;
        [SerializeField]
        Items items;
        #endregion
        #region Parameters
        [Header("Parameter")]
        public int changeKeyLength = 12;
        #endregion
        #region Members
        readonly string[] _notes = new string[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        /// <summary>
        /// Maps each key object's name to its MIDI note number, from C4 = 48 up to C6 = 72; every
        /// child must be named exactly like one of these keys, or the lookup in MakeNotePalette
        /// throws.
        /// </summary>
        readonly Dictionary<string, int> _notePalettes = new Dictionary<string, int>
        {
            {"C4",48},
            {"C#4",49 },
            {"D4",50 },
            {"D#4",51 },
            {"E4",52 },
            {"F4",53 },
            {"F#4",54 },
            {"G4",55 },
            {"G#4",56 },
            {"A4",57 },
            {"A#4",58 },
            {"B4",59 },
            {"C5",60 },
            {"C#5",61 },
            {"D5",62 },
            {"D#5",63 },
            {"E5",64 },
            {"F5",65 },
            {"F#5",66 },
            {"G5",67 },
            {"G#5",68 },
            {"A5",69 },
            {"A#5",70 },
            {"B5",71 },
            {"C6",72 },
        };
        /// <summary>
        /// Semitone offsets above the key; the key is added separately as the first scale note, so
        /// "Major" yields seven notes.
        /// </summary>
        readonly Dictionary<string, int[]> _scaleNoteIndexes = new Dictionary<string, int[]>
        {
            {"Major", new int[]{2, 4, 5, 7, 9, 11}},
        };
        /// <summary>
        /// Semitone offsets above the root; GetChordNotes adds the root as the first entry, so ""
        /// gives a three-note triad.
        /// </summary>
        readonly Dictionary<string, int[]> _chordNoteIndexes = new Dictionary<string, int[]>
        {
            {"", new int[]{4,7}},
            {"m", new int[]{3,7}},
            {"7", new int[]{4,7,10}},
            {"m7", new int[]{3,7,10}},
            {"dim", new int[]{3,6,9}},
            {"6", new int[]{ 4,7,9 }},
            {"m6", new int[]{3,7,9}},
            {"sus4", new int[]{ 5,7 }},
            {"7sus4", new int[]{ 5,7,10 }},
        };
        /// <summary>
        /// Lowest and highest octave with keys; MakeNotePalette walks every octave from the first
        /// to the second, and the melody methods check note numbers against 4 * 12 = 48 and 6 * 12
        /// = 72 through IsBetween.
        /// </summary>
        readonly int[] _playableOctaves = new int[] { 4, 6 };
        /// <summary>
        /// Note name to its keys in each octave present, for example "C" to C4, C5 and C6 but "C#"
        /// only to C#4 and C#5, since the palette ends at C6.
        /// </summary>
        readonly Dictionary<string, GameObject[]> _noteObjects = new Dictionary<string, GameObject[]>();
        readonly Dictionary<int, GameObject> _melodyObjects = new Dictionary<int, GameObject>();
        Datas.MusicInfo _musicInfo;
        string[] _scaleNotes;
        /// <summary>
        /// A single field for all keys: it holds the colour saved by the latest SetMelodyNoteOn and
        /// is put back by SetMelodyNoteOff.
        /// </summary>
        Color _melodyObjectOrgColor;
        #endregion

        /// <summary>
        /// 中央基準の音名を取得
        /// </summary>
        public int GetBaseKey()
        {
            // With octaves 4 and 6 the median is 5, so the base key is 12 * 5 = 60, the C5 entry
            // of _notePalettes.
            int median = (int)Functions.FindMedian(_playableOctaves.ToList());
            return 12 * median;
        }

        /// <summary>
        /// 音編集のための前情報。最初に呼ぶこと。
        /// </summary>
        public void Init(Datas.MusicInfo musicInfo)
        {
            _musicInfo = musicInfo;
            // MakeNotePalette fills _noteObjects first, and every method that marks keys reads it;
            // SetScaleNotes also needs the _scaleNotes set on the next line.
            MakeNotePalette();
            _scaleNotes = GetScaleNotes();
        }

        /// <summary>
        /// 音符オブジェクトの作成と紐付け
        /// </summary>
        void MakeNotePalette()
        {
            var objs = Functions.GetChildren(transform).Select(child => child.gameObject).ToArray();
            foreach (var note in _notes)
            {
                var objList = new List<GameObject>();
                // The octave bound is inclusive. Names are matched with Contains, so "C4" does not
                // match the key "C#4", and each key gets its handlers once.
                for (var octave = _playableOctaves[0]; octave <= _playableOctaves[1]; octave++)
                {
                    foreach (var obj in objs)
                    {
                        if (obj.name.Contains(string.Format("{0}{1}", note, octave)))
                        {
                            var noteObj = SetEventTrigger(obj);
                            objList.Add(noteObj);
                        }
                    }
                }
                _noteObjects[note] = objList.ToArray();
            }
            foreach (var obj in objs)
            {
                // Keyed by note number so the SetMelody... methods can look a key up straight from
                // an incoming note value. The key's triggers are already set above.
                _melodyObjects[_notePalettes[obj.name]] = obj;
            }
        }

        /// <summary>
        /// 音符オブジェクトにイベントを設定
        /// </summary>
        GameObject SetEventTrigger(GameObject noteObject)
        {
            // The handlers capture noteObject and pass its name, which PlayNote looks up in
            // _notePalettes.
            noteObject.AddComponent<EventTrigger>();
            var trigger = noteObject.GetComponent<EventTrigger>();
            var entryPointerEnter = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerEnter
            };
            entryPointerEnter.callback.AddListener((eventData) => { OnPointerEntered(noteObject.name); });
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
            entryPointerDown.callback.AddListener((eventData) => { OnPointerDowned(noteObject.name); });
            trigger.triggers.Add(entryPointerDown);
            var entryPointerUp = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerUp
            };
            entryPointerUp.callback.AddListener((eventData) => { OnPointerUped(); });
            trigger.triggers.Add(entryPointerUp);
            return noteObject;
        }

        /// <summary>
        /// スケール上の音を取得
        /// </summary>
        string[] GetScaleNotes()
        {
            // scaleName must be a key of _scaleNoteIndexes, and key must be spelled as in _notes,
            // because the key string itself becomes the first scale note and later indexes
            // _noteObjects.
            var scaleNoteIndexes = _scaleNoteIndexes[_musicInfo.scaleName];
            var scaleNotes = new string[scaleNoteIndexes.Length + 1];
            var index = _notes.FindIndex(_musicInfo.key);
            scaleNotes[0] = _musicInfo.key;
            for (var no = 0; no < scaleNoteIndexes.Length; no++)
            {
                var scaleIndex = index + scaleNoteIndexes[no];
                // One subtraction is enough, since the index and the offsets are each at most 11;
                // key "G" (7) gives G A B C D E F#, with 7 + 5 = 12 wrapping to C.
                if (scaleIndex > _notes.Length - 1)
                {
                    scaleIndex -= _notes.Length;
                }
                scaleNotes[no + 1] = _notes[scaleIndex];
            }
            return scaleNotes;
        }

        /// <summary>
        /// コード上の音を取得
        /// </summary>
        string[] GetChordNotes(string chordName)
        {
            int[] chordNoteDiffs;
            string key;
            // A slash bass is left out: "C/E" gives the notes of C.
            chordName = chordName.Split('/')[0];
            // A '#' or 'b' anywhere makes the root two characters, and the rest is the suffix.
            // "F#m7" gives root F# (6) and notes F# A C# E, where 6 + 10 = 16 wraps to 4.
            if (chordName.Contains("#") || chordName.Contains("b"))
            {
                if (chordName.Length > 2)
                {
                    chordNoteDiffs = _chordNoteIndexes[chordName[2..]];
                    key = chordName[..2];
                }
                else
                {
                    chordNoteDiffs = _chordNoteIndexes[""];
                    key = chordName;
                }
            }
            else
            {
                if (chordName.Length > 1)
                {
                    chordNoteDiffs = _chordNoteIndexes[chordName[1..]];
                    key = chordName[..1];
                }
                else
                {
                    chordNoteDiffs = _chordNoteIndexes[""];
                    key = chordName;
                }
            }
            var chordNotes = new string[chordNoteDiffs.Length + 1];
            // A flat root is the sharp below its letter: "Bb" is "A#".
            if (key.EndsWith("b")) key = _notes[(_notes.FindIndex(key[..1]) + 11) % 12];
            var index = _notes.FindIndex(key);
            // Stored after a flat is respelled, so "Bb7" lists A# D F G# and every entry matches a
            // _noteObjects key.
            chordNotes[0] = key;
            for (var no = 0; no < chordNoteDiffs.Length; no++)
            {
                var chordIndex = index + chordNoteDiffs[no];
                if (chordIndex > _notes.Length - 1)
                {
                    chordIndex -= _notes.Length;
                }
                chordNotes[no + 1] = _notes[chordIndex];
            }
            return chordNotes;
        }

        /// <summary>
        /// 範囲全てのランプを消灯
        /// </summary>
        public void ResetNaviLamps()
        {
            foreach (var note in _notes)
            {
                foreach (var obj in _noteObjects[note])
                {
                    // Index 0 is the key's own Image, since GetComponentsInChildren includes the
                    // object itself, and index 1 is the lamp image under it.
                    obj.GetComponentsInChildren<Image>()[1].enabled = false;
                }
            }
        }

        /// <summary>
        /// ナビランプの有効 / 無効が切り替わった（NaviLampEnableイベントから）。無効なら点灯中のランプを消す
        /// </summary>
        public void OnNaviLampEnabled(bool isEnable)
        {
            // Turning the lamps on lights nothing here; the next SetMelodyNoteOn shows the lamp.
            if (!isEnable)
            {
                ResetNaviLamps();
            }
        }

        /// <summary>
        /// 範囲全てのインタラクティブを切り替え
        /// </summary>
        public void SetAllNotesInteractive(bool isInteractive)
        {
            foreach (var note in _notes)
            {
                foreach (var obj in _noteObjects[note])
                {
                    obj.GetComponent<EventTrigger>().enabled = isInteractive;
                    // Fully transparent wipes the tints that SetScaleNotes and SetChordNotes add
                    // onto the current colour; without it, marking a new chord would stack on the
                    // old tints.
                    obj.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// スケール上の音符にランプ設定
        /// </summary>
        public void SetScaleNotes()
        {
            foreach (var note in _scaleNotes)
            {
                foreach (var obj in _noteObjects[note])
                {
                    // Re-enables the triggers that SetAllNotesInteractive may have turned off, so
                    // that only marked notes respond.
                    obj.GetComponent<EventTrigger>().enabled = true;
                    var image = obj.GetComponent<Image>();
                    image.color += new Color(0, 0, 1, 0.3f);
                }
            }
        }

        /// <summary>
        /// コード上の音符にランプ設定
        /// </summary>
        public void SetChordNotes(string chordName)
        {
            var chordNotes = GetChordNotes(chordName);
            foreach (var note in chordNotes)
            {
                foreach (var obj in _noteObjects[note])
                {
                    obj.GetComponent<EventTrigger>().enabled = true;
                    var image = obj.GetComponent<Image>();
                    // From a clear key, a note that is both a scale note and a chord note ends at
                    // (1, 0, 1, 0.6).
                    image.color += new Color(1, 0, 0, 0.3f);
                }
            }
        }

        /// <summary>
        /// メロディー上の音符にランプ設定
        /// </summary>
        public void SetMelodyNotes(int noteValue)
        {
            // The number must also have a key in _melodyObjects, or the lookup throws. Unlike
            // SetMelodyNoteOn, this shows the lamp whatever isNaviLampEnable is, and it saves no
            // colour for SetMelodyNoteOff to restore.
            if (noteValue.IsBetween(_playableOctaves[0] * 12, _playableOctaves[1] * 12))
            {
                var obj = _melodyObjects[noteValue];
                obj.GetComponent<EventTrigger>().enabled = true;
                var image = obj.GetComponent<Image>();
                image.color = new Color(0.0f, 1.0f, 0.0f, 0.4f);
                obj.GetComponentsInChildren<Image>()[1].enabled = true;
            }
        }

        /// <summary>
        /// メロディー上の音符にランプ設定
        /// </summary>
        public void SetMelodyNoteOn(int noteValue)
        {
            if (noteValue.IsBetween(_playableOctaves[0] * 12, _playableOctaves[1] * 12))
            {
                var obj = _melodyObjects[noteValue];
                obj.GetComponent<EventTrigger>().enabled = true;
                // Saved before the green replaces it, so SetMelodyNoteOff can put back the scale
                // or chord tint.
                _melodyObjectOrgColor = obj.GetComponent<Image>().color;
                obj.GetComponent<Image>().color = new Color(0.0f, 1.0f, 0.0f, 0.4f);
                // The lamp lights only while the items' navigation lamp switch is on.
                obj.GetComponentsInChildren<Image>()[1].enabled = items.isNaviLampEnable;
            }
        }

        /// <summary>
        /// メロディー上の音符にランプ設定
        /// </summary>
        public void SetMelodyNoteOff(int noteValue)
        {
            if (noteValue.IsBetween(_playableOctaves[0] * 12, _playableOctaves[1] * 12))
            {
                var obj = _melodyObjects[noteValue];
                // Restores the colour saved by the latest SetMelodyNoteOn; the key's trigger stays
                // enabled.
                obj.GetComponent<Image>().color = _melodyObjectOrgColor;
                obj.GetComponentsInChildren<Image>()[1].enabled = false;
            }
        }

        /// <summary>
        /// 音を鳴らす
        /// </summary>
        void PlayNote(string note)
        {
            if (soundFontManager.GetIsSoundFontLoaded())
            {
                // Example: key "C5" is 60, and with deltaKey 1 and changeKeyLength 12 it plays 72.
                var value = _notePalettes[note] + (transpose.deltaKey * changeKeyLength);
                midiStreamManager.PlayNote(value, midiStreamManager.GetStreamChannel(), -1, 100, 0);
            }
        }

        /// <summary>
        /// 音符に乗った
        /// </summary>
        void OnPointerEntered(string note)
        {
            // Ends the previous hover note before the next key sounds.
            OnPointerExited();
            if (!items.isClickOnlyPlayable && soundFontManager.GetIsSoundFontLoaded())
            {
                PlayNote(note);
            }
        }

        /// <summary>
        /// 音符に乗っていた音符から外れた
        /// </summary>
        void OnPointerExited()
        {
            // In click-only mode leaving a key does not stop the note; the release handler does
            // that.
            if (!items.isClickOnlyPlayable && soundFontManager.GetIsSoundFontLoaded() && midiStreamManager.GetMptkEvent() != null)
            {
                midiStreamManager.StopNote();
            }
        }

        /// <summary>
        /// 音符をクリックした（押した）
        /// </summary>
        void OnPointerDowned(string note)
        {
            // A click plays in both modes after stopping any sounding note.
            OnPointerUped();
            if (soundFontManager.GetIsSoundFontLoaded())
            {
                PlayNote(note);
            }
        }

        /// <summary>
        /// 音符から手が離れた
        /// </summary>
        void OnPointerUped()
        {
            // Ignores isClickOnlyPlayable, so releasing a key stops the note in either mode.
            if (soundFontManager.GetIsSoundFontLoaded() && midiStreamManager.GetMptkEvent() != null)
            {
                midiStreamManager.StopNote();
            }
        }
    }
}
