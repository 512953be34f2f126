/*
 * Runs the chord sequencer scene. Start locks the panels and starts the sound font load, and
 * OnSoundFontLoaded unlocks them and builds the default scale's chord buttons. The spawned buttons
 * are kept in _sequences, which is rebuilt or shifted when a scale is picked, a chord is added,
 * the key changes, a song's chords are generated, or a save is loaded. Chord names are split into
 * root, suffix and slash bass, so they can be transposed or turned back into the tone and type
 * indexes that OnCreateChord takes. Named saves are stored through ES3 as lists of string arrays:
 * one per button, then a final key entry. OnDataLoaded checks every entry before it replaces the
 * current buttons.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniGLTF;
using UnityEngine.SceneManagement;
using TMPro;
using GuitarPlay;
using NoteDatas;

namespace ChordSequencer
{
    /// <summary>
    /// ChordSequencerSceneの司令塔クラス
    /// </summary>
    public class ChordSequencerDirector : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private SoundFontManager soundFontManager = default;
        [SerializeField] private MidiFileManager midiFileManager = default;
        [SerializeField] private MusicDBManager musicDBManager = default;
        [SerializeField] private PatchButtons patchButtons = default;
        [SerializeField] private Items items = default;
        [SerializeField] private Transpose transpose = default;
        [SerializeField] private Controller controller = default;
        [SerializeField] private TextMeshProUGUI chordText = default;
        [SerializeField] private SequencerPanel sequencerPanel = default;
        [SerializeField] private MusicPlayPanel musicPlayPanel = default;
        [SerializeField] private SequenceSpawner sequenceSpawner = default;
        [SerializeField] private ChordSpawner chordSpawner = default;
        /// <summary>
        /// Indexed by mode number. ChangeMode activates only the panel whose index equals the mode,
        /// and it indexes modeButtonIcons the same way, so both arrays need an entry for modes 0
        /// and 1.
        /// </summary>
        [SerializeField] private GameObject[] modePanels = default;
        [SerializeField] private Button modeButton = default;
        [SerializeField] private Sprite[] modeButtonIcons = default;
        /// <summary>
        /// Index into ScaleNames for the scale built once the sound font has loaded.
        /// </summary>
        [SerializeField] private int defaultScaleIndex = default;
        [SerializeField] private SceneLoader sceneLoader = default;
        /// <summary>
        /// If this toggle is left unset, it counts as on, both for song loading and for chord
        /// generation.
        /// </summary>
        [SerializeField] private Toggle chordsGenerateToggle = default;
        private Cursor3D.Cursor3D_Drawer _cursor3D_Drawer;
        private HelpSystem.ShortcutManager _shortcutManager;
        private MusicDBManager.MusicInfos _musicInfos;

        [NonSerialized]
        [Header("Parameter")]
        public Datas datas = new Datas();
        /// <summary>
        /// Current key as a note number. OnPlayListLoaded sets it to 60 plus the index of the
        /// song's tone name in ToneNames, and OnKeyChanged shifts the buttons by the difference
        /// from it.
        /// </summary>
        public int keyNo = 60;
        /// <summary>
        /// Spawned chord button objects, each expected to carry a SequenceButton. OnDataNameChanged
        /// writes them in this order.
        /// </summary>
        private List<GameObject> _sequences = new List<GameObject>();
        /// <summary>
        /// Either 0 or 1, flipped by the mode button; mode 1 also shows the BPM panel and the
        /// melody button.
        /// </summary>
        private int _currentMode;
        private int _playListIndex;
        private int _chordChannel;//MusicXMLに定義されているコード情報のチャンネル番号（MusicXMLの定義通り0から始まる）

        /// <summary>
        /// Single ES3 file that holds every named save, each stored under its data name as the key.
        /// </summary>
        public const string SaveDataPath = "SaveData/ChordSequencer.es3";

        void Start()
        {
            datas.mode = Datas.Mode.CodeSequencer;
            sceneLoader.datas = datas;
            _shortcutManager=FindAnyObjectByType<HelpSystem.ShortcutManager>();
            _cursor3D_Drawer = FindAnyObjectByType<Cursor3D.Cursor3D_Drawer>();
            if(_cursor3D_Drawer)_cursor3D_Drawer.SetCursor3D_Object("eighth_note",new Vector2(0,-15),100);
            // The controller stays locked until a song is chosen in OnPlayListLoaded.
            controller.GetComponent<CanvasGroup>().interactable = false;
            transpose.SetIsOctaveShift(false);
            transpose.SetKey(keyNo);
            // Song metadata is read from an SQLite file in streaming assets; each array in
            // _musicInfos is indexed by playlist position.
            string dbPath = Path.Combine(Application.streamingAssetsPath, "SampleMusicInfos.sqlite");
            _musicInfos = musicDBManager.GetMusicInfos(dbPath);
            musicPlayPanel.Init(_musicInfos, (int)datas.locale);
            // The panels stay locked here and are unlocked only in OnSoundFontLoaded.
            SetPanelsInteractive(false);
            soundFontManager.Init(1);
            SetDwellSliderActive();
        }

        private void SetDwellSliderActive()
        {
            // Without a scene loader there is no slider to show or hide.
            if (sceneLoader == null)
            {
                return;
            }

            bool isActive;
            // If reading the visibility setting throws, the slider is shown.
            try
            {
                isActive = DwellSliderVisibility.IsActive;
            }
            catch
            {
                isActive = true;
            }

            sceneLoader.SetDwellSliderActive(isActive);
        }

        public void OnSoundFontLoaded()
        {
            // Items are initialised before the panels become usable; then the default scale's
            // buttons are built and the current mode's panel is shown.
            items.Init();
            SetPanelsInteractive(true);
            OnCreateScale(defaultScaleIndex);
            ChangeMode(_currentMode);
        }

        private void SetPanelsInteractive(bool isInteractive)
        {
            items.GetComponent<CanvasGroup>().interactable = isInteractive;

            foreach(var panel in modePanels)
            {
                panel.GetComponent<CanvasGroup>().interactable = isInteractive;
            }

            modeButton.interactable = isInteractive;
            transpose.GetComponent<CanvasGroup>().interactable = isInteractive;
        }

        /// <summary>
        /// キーが変わったときの処理（スケール&コードの移調処理を追加実装）
        /// </summary>
        public void OnKeyChanged(int kn)
        {
            // The shift is new key minus old; going from 60 to 62 gives d = 2, so every button's
            // notes and name move up two steps.
            int d = kn - keyNo;
            keyNo = kn;

            if (_sequences is not null)
            {
                var gen = new ChordGenerator();

                foreach(var s in _sequences)
                {
                    var seq = s.GetComponent<SequenceButton>();

                    int[]  oldNotes = seq.notes;

                    // --- コード名も +d 半音移調 ---
                    string newChord = TransposeChordName(seq.chordName, gen.ToneNames, d);

                    //コードのトランスポーズ
                    int[]  newNotes = gen.Transpose(oldNotes, d).Item1;

                    // --- ボタンのノートと見た目を更新 ---
                    seq.SetChord(newNotes, newChord);
                }
            }
        }

        /// <summary>
        /// コード名の先頭音名を除去する
        /// </summary>
        private string RemoveToneName(string chord, string[] toneNames)
        {
            // Only the suffix is returned, and the bass is dropped; if "C#" is a tone name,
            // "C#m7/G#" gives "m7".
            var (_, suffix, _) = ParseChordName(chord, toneNames);

            return suffix;
        }

        /// <summary>
        /// コード名全体を指定半音数だけ移調する。
        /// ルート音と、"/" より後ろのベース音の両方を移調する。
        /// </summary>
        private string TransposeChordName(string chord, string[] toneNames, int diff)
        {
            var (root, suffix, bass) = ParseChordName(chord, toneNames);

            // A name that starts with no known tone name is returned unchanged.
            if(string.IsNullOrEmpty(root))
            {
                return chord;
            }

            string transposedRoot = TransposeToneName(root, toneNames, diff);
            // The "/" and bass are written back only when the name had a bass.
            string transposedBass = string.IsNullOrEmpty(bass)
                ? ""
                : "/" + TransposeToneName(bass, toneNames, diff);

            return transposedRoot + suffix + transposedBass;
        }

        private static (string TonePrefix, string Suffix, string Bass) ParseChordName(string chord, string[] toneNames)
        {
            // Null is treated as empty. Only the text between the first and second slash counts as
            // bass.
            string[] parts = (chord ?? "").Split('/');
            string chordBody = parts.Length > 0 ? parts[0] : "";
            string bass = parts.Length > 1 ? parts[1] : "";

            // Longer names are tried first, so "C#m" matches "C#" rather than "C". With no match,
            // the root is empty and the whole body becomes the suffix.
            foreach(var name in toneNames.OrderByDescending(t => t.Length))
            {
                if(chordBody.StartsWith(name))
                {
                    return (name, chordBody[name.Length..], bass);
                }
            }

            return ("", chordBody, bass);
        }

        private static string TransposeToneName(string toneName, string[] toneNames, int diff)
        {
            // Only exact matches are shifted; an unknown name is returned as it is.
            int idx = Array.IndexOf(toneNames, toneName);

            if(idx < 0)
            {
                return toneName;
            }

            // The second modulo keeps negative shifts in range. With 12 names, index 1 shifted by
            // -3 gives -2 % 12 = -2, then +12 = 10, so index 10; index 10 shifted by +3 gives 13 %
            // 12 = 1.
            int newIdx = ((idx + diff) % toneNames.Length + toneNames.Length) % toneNames.Length;

            return toneNames[newIdx];
        }

        public void OnPlayStatusChanged(int statusNo)
        {
            // Only a stop clears the chord text; other statuses leave the last chord shown.
            if(statusNo == (int)PlayStatus.Stop)
            {
                chordText.text = "";
            }
        }

        void Update()
        {
            // The time display is refreshed each frame only while MIDI plays, using the time
            // signature that OnPlayListLoaded stores in datas.
            if(!midiFileManager.GetIsPlaying())
                return;

            if(midiFileManager != null && midiFileManager.GetIsPlaying())
            {
                musicPlayPanel.SetTime(
                    midiFileManager.GetRemainingBarBeatTickString(
                        datas.musicInfo.timeSignatureNumerator,
                        datas.musicInfo.timeSignatureDenominator,
                        true,
                        true
                    )
                );
            }
        }

        private void ChangeMode(int currentMode)
        {
            for(int i=0;i<modePanels.Length;i++)
            {
                modePanels[i].SetActive(i==currentMode);
            }

            transpose.SetBPMPanelVisible(currentMode == 1);
            items.SetMelodyButtonVisible(currentMode == 1);
            modeButton.GetComponent<Image>().sprite = modeButtonIcons[currentMode];
        }

        public void OnCreateScale(int scaleIndex)
        {
            // Every current button is destroyed first, so choosing a scale replaces the buttons
            // rather than adding to them.
            if(_sequences is not null)
            {
                foreach(var s in _sequences)                
                {
                    Destroy(s);
                }
                _sequences.Clear();
            } 

           ScaleGenerator sg = new ScaleGenerator();
           ChordGenerator cg = new ChordGenerator();

            // Builds one note set and chord name per scale degree, from the current key's tone
            // name and octave.
            var notesAndChords = sg.Generate(
                cg.GetToneName(keyNo),  //key:"C","G#","F" etc
                cg.GetOctaveNo(keyNo),  //octaveNo: 60, 66, 68 etc
                sg.ScaleNames[scaleIndex],   //type name
                3,      //inversion 0:root 1:first 2:second
                false//preferFlats：シャープ表記（移調・コード生成で使う ChordGenerator.ToneNames と同じ）
            );

            foreach(var (notes, chordName) in notesAndChords)
            {
                Debug.Log($"{chordName} : {string.Join(",", notes)}");
            }

            // The list returned by the spawner becomes the new _sequences.
            _sequences = sequenceSpawner.SpawnNow(notesAndChords);
        }

        public void OnCreateChord(int chordBaseIndex, int octaveNo, int chordTypeIndex)
        {
            ChordGenerator cg = new ChordGenerator();
            // Both indexes refer to ChordGenerator's own arrays, so they must be within ToneNames
            // and ChordTypeNames.
            string chordBase = cg.ToneNames[chordBaseIndex];
            string chordType = cg.ChordTypeNames[chordTypeIndex];

            int[] notes = cg.GetToneNos(chordBase, octaveNo, chordType);
            string chordTypeName;

            // Type names become display suffixes, so tone "A" with "Minor" is named "Am".
            // OnChordGenerated maps these same suffixes back to type names.
            if(chordType == "Major")
            {
                chordTypeName = "";
            }
            else if(chordType == "Minor")
            {
                chordTypeName = "m";
            }
            else if(chordType == "Diminished")
            {
                chordTypeName = "dim";
            }
            else if(chordType == "Augmented")
            {
                chordTypeName = "aug";
            }
            else if(chordType == "Sus4")
            {
                chordTypeName = "sus4";
            }
            else if(chordType == "Sus2")
            {
                chordTypeName = "sus2";
            }
            else if(chordType == "Add9")
            {
                chordTypeName = "add9";
            }
            else if(chordType == "Add11")
            {
                chordTypeName = "add11";
            }
            else if(chordType == "Add13")
            {
                chordTypeName = "add13";
            }
            else
            {
                // Any other type is used as its own suffix, which matches the last branch in
                // OnChordGenerated.
                chordTypeName = chordType;
            }

            // The current buttons are passed in so the spawner can give the new one the next id
            // after the highest.
            _sequences.Add(chordSpawner.SpawnNow(notes, chordBase + chordTypeName, _sequences.ToArray()));
        }

        public bool GetExsistSequence()
        {
            // True only when at least one button exists.
            if(_sequences is not null && _sequences.Count > 0)
            {
                return true;
            }

            return false;
        }

        public void OnAllSequenceDeleted()
        {
            if(_sequences is not null)
            {
                foreach(var s in _sequences)
                {
                    // The cancel sound is played once per destroyed button.
                    AudioManager.SEManager.Instance.Play("SE/Cancel8");
                    Destroy(s);
                }
                _sequences.Clear();
            }
        }
        
        public void OnSequenceDeleted(GameObject sequence)
        {
            print($"{sequence.GetComponent<SequenceButton>().chordName}: 削除処理実行");
            AudioManager.SEManager.Instance.Play("SE/Cancel8");
            Destroy(sequence);
            // The object is also removed from the list, so later transposes and saves no longer
            // include it.
            _sequences.Remove(sequence);            
        }

        public void OnChordChanged(string chord)
        {
            chordText.text = chord;
        }

        /// <summary>
        /// プレイリストのサムネイルがクリックされた時
        /// </summary>
        /// <param name="playListIndex"></param>
        public void OnPlayListLoaded(int playListIndex)
        {
            // Playback stops and the chord text clears before another song is set up.
            midiFileManager.Stop();

            chordText.text = "";
            _playListIndex = playListIndex;

            // Channels in the database count from 1; subtracting 1 gives the index that items and
            // the MIDI manager use.
            int channel = _musicInfos.melodyChs[_playListIndex] - 1;
            items.SetMelodyChannel(channel);
            midiFileManager.SetMelodyChannel(channel);
            transpose.SetBPM(_musicInfos.bpms[_playListIndex]);

            string[] titles = new string[_musicInfos.ids.Length];

            // Titles are built for every song, but only the selected one is shown. Sample songs
            // get a suffix in a smaller size through a TextMeshPro size tag.
            for(int i=0;i<_musicInfos.ids.Length;i++)
            {
                if(_musicInfos.isSamples[i])
                {
                    if (datas.locale == LocaleManager.LocaleManager.Locale.Jp)
                    {
                        titles[i] = _musicInfos.jpTitles[i] + "<size=-20>（サンプル）</size>";
                    }
                    else if (datas.locale == LocaleManager.LocaleManager.Locale.En)
                    {
                        titles[i] = _musicInfos.enTitles[i] + "<size=-20> (sample) </size>";
                    }
                }
                // Other songs show their title as it is stored.
                else if (datas.locale == LocaleManager.LocaleManager.Locale.Jp)
                {
                    titles[i] = _musicInfos.jpTitles[i];
                }
                else if (datas.locale == LocaleManager.LocaleManager.Locale.En)
                {
                    titles[i] = _musicInfos.enTitles[i];
                }
            }

            string[] copyrights = null;

            if (datas.locale == LocaleManager.LocaleManager.Locale.Jp)
            {
                copyrights=_musicInfos.jpCopyrights;
            }
            else if (datas.locale == LocaleManager.LocaleManager.Locale.En)
            {
                copyrights = _musicInfos.enCopyrights;

            }

            musicPlayPanel.SetInfos(titles[_playListIndex],copyrights[_playListIndex]);

            // The key is the tone name's index plus 60; a tone at index 2 gives 62.
            int key = Array.IndexOf(new ChordGenerator().ToneNames, _musicInfos.keys[_playListIndex]) + 60;

            // With generation on, the current buttons and their names move by the distance to the
            // new key. With it off, only keyNo changes, and the buttons keep their notes.
            if (chordsGenerateToggle == null || chordsGenerateToggle.isOn)
            {
                // ▼コードトグルがオンなら移調処理付きで鳴らす
                OnKeyChanged(key);
            }
            else
            {
                // オフなら移調せず変数だけ更新、鳴らさない
                keyNo = key;
            }

            // The transpose panel shows the new key in both cases.
            transpose.SetKey(keyNo);

            // Song ids count from 1; the MIDI file index counts from 0.
            midiFileManager.LoadMidiFile(_musicInfos.ids[_playListIndex]-1);
            controller.GetComponent<CanvasGroup>().interactable = true;

            // The time signature is stored before the first SetTime call because both this call
            // and Update read it from datas.
            datas.musicInfo.timeSignatureNumerator = _musicInfos.timeSignatureNumerators[_playListIndex];
            datas.musicInfo.timeSignatureDenominator = _musicInfos.timeSignatureDenominator[_playListIndex];
            musicPlayPanel.SetTime(
                midiFileManager.GetRemainingBarBeatTickString(
                    datas.musicInfo.timeSignatureNumerator,
                    datas.musicInfo.timeSignatureDenominator,
                    true,
                    true
                )
            );

            // Kept in a field so that OnChordGenerated reads chords from the same channel.
            _chordChannel = _musicInfos.chordChs[_playListIndex] - 1;
            midiFileManager.SetChordChannel(_chordChannel);
        }

        /// <summary>
        /// プレイボタンが押された時にコードを自動生成（&シーケンサに表示）するメソッド（ChordGeneratorは音名付きのコード生成）
        /// </summary>
        public void OnChordGenerated(bool isGenerateChords)
        {
            // When the toggle is off, nothing happens and the current buttons stay.
            if (chordsGenerateToggle != null && !chordsGenerateToggle.isOn)
                return;

            if(isGenerateChords)
            {
                // 1) すでに Sequences にあるボタン(GameObject)をまとめて破棄
                if (_sequences is not null)
                {
                    foreach (var s in _sequences)
                        Destroy(s);
                    _sequences.Clear(); // List<GameObject> を空にする
                }
                
                //2) シーケンスの取得
                // A slash bass is dropped, as a button is made from a root and a chord type only:
                // "Bm/A" gives the Bm button.
                string[] chords = midiFileManager.GetDistinctChords(_chordChannel).Select(c => c.Split('/')[0]).Distinct().ToArray();

                //3) コード名からchordTypeName, toneName を取り出して　OnCreateChord() を呼ぶ
                var gen = new ChordGenerator();

                // Each chord name is turned back into a tone index and a chord type index for
                // OnCreateChord.
                foreach(var chord in chords)
                {
                    string chordTypeName = RemoveToneName(chord, gen.ToneNames);
                    string toneName;

                    // An empty suffix means a major chord, so the whole name is the tone.
                    if(chordTypeName == "")
                    {
                        chordTypeName = "Major";
                        toneName = chord;
                    }
                    else if(chordTypeName == "m")
                    {
                        chordTypeName = "Minor";
                        // The tone is whatever remains after the suffix text is removed: "Am"
                        // gives "A".
                        toneName = chord.Replace("m", "");
                    }
                    else if(chordTypeName == "dim")
                    {
                        chordTypeName = "Diminished";
                        toneName = chord.Replace("dim", "");
                    }
                    else if(chordTypeName == "aug")
                    {
                        chordTypeName = "Augmented";
                        toneName = chord.Replace("aug", "");
                    }
                    else if(chordTypeName == "sus4")
                    {
                        chordTypeName = "Sus4";
                        toneName = chord.Replace("sus4", "");
                    }
                    else if(chordTypeName == "sus2")
                    {
                        chordTypeName = "Sus2";
                        toneName = chord.Replace("sus2", "");
                    }
                    else if(chordTypeName == "add9")
                    {
                        chordTypeName = "Add9";
                        toneName = chord.Replace("add9", "");
                    }
                    else if(chordTypeName == "add11")
                    {
                        chordTypeName = "Add11";
                        toneName = chord.Replace("add11", "");
                    }
                    else if(chordTypeName == "add13")
                    {
                        chordTypeName = "Add13";
                        toneName = chord.Replace("add13", "");
                    }
                    else
                    {
                        // Any other suffix is kept as the type name, and the tone is the chord
                        // with that suffix removed.
                        toneName = chord.Replace(chordTypeName, "");
                    }

                    int chordBaseIndex = Array.IndexOf(gen.ToneNames, toneName);
                    int chordTypeIndex = Array.IndexOf(gen.ChordTypeNames.ToArray(), chordTypeName);
                    // Every generated chord uses octave 4.
                    int octaveNo = 4;
                    
                    // ここで生成処理を呼び出す
                    OnCreateChord(chordBaseIndex, octaveNo, chordTypeIndex);
                }
            }
        }

        /// <summary>
        /// Name of the save now shown. It is cleared when that save is deleted, follows a rename,
        /// and is set only after a load finishes.
        /// </summary>
        public string LoadedDataName { get; private set; }

        public static string[] GetSavedDataNames()
        {
            // If there is no save file yet, the result is an empty list.
            if (!ES3.FileExists(SaveDataPath))
            {
                return Array.Empty<string>();
            }

            var dataNames = ES3.GetKeys(SaveDataPath);
            // Keys are returned in the reverse of the order ES3 gives them.
            Array.Reverse(dataNames);
            return dataNames;
        }

        public void DeleteSavedData(string dataName)
        {
            ES3.DeleteKey(dataName, SaveDataPath);

            if (LoadedDataName == dataName)
            {
                LoadedDataName = null;
            }
        }

        public void RenameSavedData(string originalName, string newName)
        {
            // Checks run in this order: blank name, missing original, same name (nothing to do),
            // then name already taken.
            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new ArgumentException("A data name is required.");
            }

            if (!ES3.KeyExists(originalName, SaveDataPath))
            {
                throw new InvalidOperationException("The selected data no longer exists.");
            }

            if (originalName == newName)
            {
                return;
            }

            if (ES3.KeyExists(newName, SaveDataPath))
            {
                throw new InvalidOperationException("The data name already exists.");
            }

            // The data is copied under the new key before the old key is deleted, so a failed save
            // leaves the original in place.
            var data = ES3.Load<List<string[]>>(originalName, SaveDataPath);
            ES3.Save(newName, data, SaveDataPath);
            ES3.DeleteKey(originalName, SaveDataPath);

            if (LoadedDataName == originalName)
            {
                LoadedDataName = newName;
            }
        }

        /// <summary>
        /// ロード処理（選択した名前のセーブデータを復元する。戻り値なしの同期処理）
        /// </summary>
        public void OnDataLoaded(string dataName)
        {
            // A missing name or key is ignored without error; malformed data throws.
            if (string.IsNullOrEmpty(dataName) || !ES3.KeyExists(dataName, SaveDataPath))
            {
                return;
            }

            // Each entry except the last holds id, chord name, "x,y,z" position, comma-separated
            // notes and, optionally, an "x,y,z" scale.
            var data = ES3.Load<List<string[]>>(dataName, SaveDataPath);

            if (data == null || data.Count == 0)
            {
                throw new InvalidDataException("The saved sequence is empty.");
            }

            // The final entry holds only the key number.
            var loadedKeyNo = int.Parse(data[^1][0]);

            // This pass parses every field only to check it, so a bad entry throws before any
            // current button is destroyed.
            foreach (var entry in data.Take(data.Count - 1))
            {
                if (entry == null || entry.Length < 4)
                {
                    throw new InvalidDataException("Invalid saved sequence.");
                }

                _ = int.Parse(entry[0]);
                if (entry[1] == null)
                {
                    throw new InvalidDataException("Invalid chord name.");
                }

                var positionParts = entry[2].Split(",");
                if (positionParts.Length != 3)
                {
                    throw new InvalidDataException("Invalid saved position.");
                }

                foreach (var positionPart in positionParts)
                {
                    _ = float.Parse(positionPart);
                }

                foreach (var noteText in entry[3].Split(","))
                {
                    _ = int.Parse(noteText);
                }

                // Entries with only four fields load with the prefab's own scale.
                if (entry.Length > 4)
                {
                    var scaleParts = entry[4].Split(",");
                    if (scaleParts.Length < 3)
                    {
                        throw new InvalidDataException("Invalid saved scale.");
                    }

                    foreach (var scalePart in scaleParts)
                    {
                        _ = float.Parse(scalePart);
                    }
                }
            }

            // Cleared while the buttons are rebuilt; it gets the new name only after every entry
            // has spawned.
            LoadedDataName = null;

            if (_sequences is not null)
            {
                foreach (var sequence in _sequences)
                {
                    Destroy(sequence);
                }

                _sequences.Clear();
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                int id = int.Parse(data[i][0]);
                // Reverses the comma swap that OnDataNameChanged makes in chord names.
                string chordName = data[i][1].Replace("𱁬", ",");
                string[] posArr = data[i][2].Split(",");
                Vector3 position = new Vector3(
                    float.Parse(posArr[0]),
                    float.Parse(posArr[1]),
                    float.Parse(posArr[2])
                );
                int[] notes = data[i][3].Split(",").Select(n => int.Parse(n)).ToArray();
                
                // The saved id and position are reused as they are, with no overlap search.
                var seq = chordSpawner.SpawnFixPosition(notes, chordName, position, id);

                // シーケンスボタン個別スケール復元
                if (data[i].Length > 4 && seq.TryGetComponent<SequenceButton>(out var seqBtn))
                {
                    string[] scaleArr = data[i][4].Split(",");
                    if (scaleArr.Length >= 3)
                    {
                        Vector3 scale = new Vector3(
                            float.Parse(scaleArr[0]),
                            float.Parse(scaleArr[1]),
                            float.Parse(scaleArr[2])
                        );
                        seqBtn.SetScale(scale);
                    }

                }

                _sequences.Add(seq);
            }

            // The key is restored without transposing, because the notes were saved already in
            // that key.
            keyNo = loadedKeyNo;
            transpose.SetKey(keyNo);
            LoadedDataName = dataName;
        }

        /// <summary>
        /// シーケンスデータ名変更処理（ボタン操作で外部から呼ばれるメソッド）
        /// </summary>
        public void OnDataNameChanged(string name)
        {
            // Writes the current buttons under the given name, replacing any save already stored
            // under that key.
            print("データ名が変更されました: " + name);
            //リストクリア
            List<string[]> data = new List<string[]>();

            foreach(var s in _sequences)
            {
                List<string> seqData = new List<string>();

                var seq = s.GetComponent<SequenceButton>();
                string id = seq.id.ToString();
                // Commas in chord names are swapped for another character; OnDataLoaded swaps them
                // back.
                string chordName = seq.chordName.Replace(",", "𱁬");
                // Position and scale are each stored as comma-joined x, y and z.
                string position = string.Join(",", seq.transform.position.ToArray());
                string notes = string.Join(",", seq.notes);

                // スケール保存
                string scale = string.Join(",", seq.transform.localScale.ToArray());

                seqData.Add(id);
                seqData.Add(chordName);
                seqData.Add(position);
                seqData.Add(notes);
                seqData.Add(scale); // スケールを追加

                data.Add(seqData.ToArray());
            }
            
            // The trailing key entry is what OnDataLoaded reads as data[^1][0].
            data.Add(new string[]{ keyNo.ToString() });
            
            try
            {
                // Only an IOException is caught and logged; other exceptions propagate.
                ES3.Save(name, data, SaveDataPath);
            }
            catch (IOException ex)
            {
                Debug.LogWarning(ex.Message);
            }
        }

        /// <summary>
        /// 汎用ボタンがクリックされたときに呼ばれるメソッド
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            // Only the button named "ModeButton" is handled; clicks from other buttons do nothing.
            if(button.name == "ModeButton")
            {
                 AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
                _currentMode = _currentMode==0 ? 1 : 0;
                ChangeMode(_currentMode);
            }
        }

        public void OnReturnTo()
        {
            AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");

            // The 3D cursor is removed before the scene changes.
            if(_cursor3D_Drawer)
            {
                _cursor3D_Drawer.RemoveCursor3D_Object();
            }

            // The fading load is used only when an object named "FadeManager" exists.
            if(GameObject.Find("FadeManager")!=null)
            {
                FadeManager.Instance.LoadScene("TitleScene",1);
            }
            else
            {
                SceneManager.LoadScene("TitleScene");
            }
        }

        public void OnScreenshoted()
        {
            DateTime dt = DateTime.Now;
            string saveDateTime = dt.ToString("yyyyMMddHHmmss");
            // The title is the scene name, an underscore, and a 14-digit local timestamp.
            string  title = SceneManager.GetActiveScene().name + "_" + saveDateTime;
            
            _shortcutManager.TakeScreenshot(datas.dataDir, title);
        }
    }
}
