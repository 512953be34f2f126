/*
 * Runs the rhythm machine scene. It reads pattern rows from a SQLite file in StreamingAssets,
 * lists the MAIN rows in the current locale, and loads the selected pattern's tempo, name, pad
 * notes and MIDI file. Fill patterns of the same genre can interrupt the main pattern. Three flags
 * track whether a fill is playing, whether the main pattern should resume after it, and whether
 * the main pattern itself is playing. When the MIDI file manager reports a file finished, the main
 * pattern is reloaded and played again only if it was playing. Controls stay locked until
 * OnSoundFontLoaded, which selects the first pattern.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using GuitarPlay;
using Cursor3D;
using HelpSystem;
using FM;
using AudioManager;
using NoteDatas;

namespace RhythmMachine
{
    public class RhythmMachineDirector : MonoBehaviour
    {
        [NonSerialized]
        [Header("Parameter")]
        public Datas datas = new Datas();

        [Header("Assets")]
        [SerializeField]
        private SoundFontManager soundFontManager;
        [SerializeField]
        private MidiFileManager midiFileManager;
        [SerializeField]
        private PatternDBManager patternDBManager;
        [SerializeField]
        private Items items;
        [SerializeField]
        private Transpose transpose;
        [SerializeField]
        private Controller controller;
        [SerializeField]
        private PatternListPanel patternListPanel;
        [SerializeField]
        private SceneLoader sceneLoader;
        [SerializeField]
        private TextMeshProUGUI patternNameText;
        [SerializeField]
        private FM.PatternListRecyclerView patternListRecyclerView;
        [SerializeField]
        private RhythmMachine rhythmMachine;
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Button stopButton;

        private Cursor3D_Drawer _cursor3D_Drawer;
        private ShortcutManager _shortcutManager;
        private PatternDBManager.PatternInfos _patternInfos;
        private string[] _fillNames = Array.Empty<string>();
        /// <summary>
        /// Stays -1 until a pattern has been loaded; while it is -1, OnMidiExternalFinished returns
        /// early and ResetToStoppedMainPattern skips reloading.
        /// </summary>
        private int _currentPatternIndex = -1;
        private bool _isFillPlaying;
        /// <summary>
        /// Set by PlayFill when the main pattern was playing and not paused at the moment the first
        /// fill of a chain started.
        /// </summary>
        private bool _resumeMainPatternAfterFill;
        private bool _isMainPatternPlaying;

        void Start()
        {
            datas.mode = Datas.Mode.RhythmMachine;
            sceneLoader.datas = datas;

            _shortcutManager = FindAnyObjectByType<ShortcutManager>();

            _cursor3D_Drawer = FindAnyObjectByType<Cursor3D_Drawer>();
            if (_cursor3D_Drawer)
            {
                _cursor3D_Drawer.SetCursor3D_Object("hand_v1_FINAL", new Vector2(0f, 0f), 1.7f);
            }

            // Play and the panels stay locked until OnSoundFontLoaded unlocks them.
            playButton.interactable = false;
            SetPanelsInteractive(false);            

            string dbPath = Path.Combine(Application.streamingAssetsPath, "RhythmPatternInfos.sqlite");
            _patternInfos = patternDBManager.GetPatternInfos(dbPath);

            // Keeps only rows typed MAIN, in database order, so list position n maps to the n-th
            // MAIN row; OnPatternListLoaded relies on this same order.
            var mainPatternInfos = _patternInfos.types
                .Select((type, index) => new { type, index })
                .Where(x => x.type == "MAIN")
                .Select(x => new PatternDBManager.PatternInfos
                {
                    jpNames = new string[] { _patternInfos.jpNames[x.index] },
                    enNames = new string[] { _patternInfos.enNames[x.index] }
                });

            
            string[] patternNames = Array.Empty<string>();
            // A locale other than Jp or En leaves the list empty.
            if (datas.locale == LocaleManager.LocaleManager.Locale.Jp)
            {
                patternNames = mainPatternInfos
                .SelectMany(p => p.jpNames)
                .ToArray();
            }
            else if (datas.locale == LocaleManager.LocaleManager.Locale.En)
            {
                patternNames = mainPatternInfos
                .SelectMany(p => p.enNames)
                .ToArray();
            }

            

            patternListRecyclerView.SetList(patternNames);

            midiFileManager.SetSourceMode(MidiFileManager.MidiSourceMode.ExternalFolder);
            // File names of all rows, MAIN and FILL alike, are handed to the manager.
            midiFileManager.SetFileNames(_patternInfos.fileNames, true);
            midiFileManager.SetRepeatable(false);
            midiFileManager.SetMelodyChannel(9);

            soundFontManager.Init(1);

            SetDwellSliderActive();
        }

        /// <summary>
        /// エイムアシストボタンのアクティブ状態を設定
        /// </summary>
        private void SetDwellSliderActive()
        {
            if (sceneLoader != null)
            {
                bool isActive;
                // If reading DwellSliderVisibility.IsActive throws anything, the slider is made
                // active.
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
        }

        public void OnSoundFontLoaded()
        {
            items.Init();
            SetPanelsInteractive(true);

            // Order matters: hover play is enabled, pattern 0 is loaded (which presses Play), its
            // list row is checked, and StopPlayback then stops it, so the scene opens stopped on
            // the first pattern.
            OnClickOnlyPlayabled(false);
            OnPatternListLoaded(0);
            patternListRecyclerView.SetCheckmarkVisibility(0, true);
            StopPlayback();
        }

        public void OnClickOnlyPlayabled(bool isClickOnlyPlayable)
        {
            rhythmMachine.SetClickOnlyPlayable(isClickOnlyPlayable);
        }

        private void SetPanelsInteractive(bool isInteractive)
        {
            items.GetComponent<CanvasGroup>().interactable = isInteractive;
            transpose.GetComponent<CanvasGroup>().interactable = isInteractive;
            controller.GetComponent<CanvasGroup>().interactable = isInteractive;
        }


        /// <summary>
        /// Selecting a list row clears all fill state, applies that row's tempo, localized name and
        /// pad notes, loads its MIDI file, collects same-genre FILL files and presses Play. A
        /// position at or beyond the number of MAIN rows makes ElementAt throw.
        /// </summary>
        public void OnPatternListLoaded(int playListIndex)
        {            
            // The list holds only the MAIN rows, so its position is turned into the row it shows.
            playListIndex = _patternInfos.types.Select((type, index) => new { type, index }).Where(x => x.type == "MAIN").ElementAt(playListIndex).index;

            midiFileManager.Stop();
            _isFillPlaying = false;
            _resumeMainPatternAfterFill = false;
            _isMainPatternPlaying = false;

            float initBPM = _patternInfos.initBPMs[playListIndex];
            transpose.SetBPM(initBPM);
            midiFileManager.ChangeTempo(initBPM);

            if (datas.locale == LocaleManager.LocaleManager.Locale.Jp)
            {
                patternNameText.text = _patternInfos.jpNames[playListIndex];
            }
            else if (datas.locale == LocaleManager.LocaleManager.Locale.En)
            {
                patternNameText.text = _patternInfos.enNames[playListIndex];
            }

            // The eight pad columns in fixed order; RhythmMachine maps rhythm button i to
            // padNos[i].
            int[] padNos = new int[] {
                _patternInfos.pad0s[playListIndex],
                _patternInfos.pad1s[playListIndex],
                _patternInfos.pad2s[playListIndex],
                _patternInfos.pad3s[playListIndex],
                _patternInfos.pad4s[playListIndex],
                _patternInfos.pad5s[playListIndex],
                _patternInfos.pad6s[playListIndex],
                _patternInfos.pad7s[playListIndex]
            };

            rhythmMachine.SetPadNos(padNos);

            midiFileManager.LoadMidiFile(_patternInfos.fileNames[playListIndex]);
            // The manager's own index of the loaded file is kept so the main pattern can be
            // reloaded by index after a fill or when the file ends.
            _currentPatternIndex = midiFileManager.GetCurrentMidiIndex();

            // Example: if the chosen MAIN row's genre is shared by three FILL rows, _fillNames
            // gets their three file names in database order, and fill button i plays the i-th.
            var fillPatternInfos = _patternInfos.types
                .Select((type, index) => new { type, index, genre = _patternInfos.genres[index] })
                .Where(x => x.genre == _patternInfos.genres[playListIndex] && x.type == "FILL")
                .Select(x => new PatternDBManager.PatternInfos
                {
                    fileNames = new string[] { _patternInfos.fileNames[x.index] }
                });
            
            _fillNames = fillPatternInfos
                .SelectMany(p => p.fileNames)
                .ToArray();

            SetPanelsInteractive(true);
            playButton.interactable = true;
            // Invoking onClick starts playback through whatever is wired to the button, the same
            // as a user click.
            playButton.onClick.Invoke();
        }

        public void StopPlayback()
        {
            // The state is read before Stop is pressed; only when nothing was playing or paused is
            // the main pattern reset here.
            bool wasMainPatternLoaded = midiFileManager.GetIsPlaying() || midiFileManager.GetIsPaused();
            stopButton.onClick.Invoke();
            if (!wasMainPatternLoaded)
            {
                ResetToStoppedMainPattern();
            }
        }

        public void PlayFill(int index)
        {
            if (index < 0 || index >= _fillNames.Length) return;

            // Only the first fill in a chain records whether to resume; a fill started during
            // another fill keeps the earlier decision.
            if (!_isFillPlaying)
            {
                _resumeMainPatternAfterFill = _isMainPatternPlaying && midiFileManager.GetIsPlaying() && !midiFileManager.GetIsPaused();
            }
            _isMainPatternPlaying = false;

            if (midiFileManager.GetIsPlaying())
            {
                midiFileManager.Stop();
            }

            midiFileManager.LoadMidiFile(_fillNames[index]);
            // Fills use the current tempo from Transpose rather than a tempo of their own.
            midiFileManager.ChangeTempo(transpose.tempo);
            _isFillPlaying = true;
            midiFileManager.Play();
        }

        public void OnMidiExternalFinished()
        {
            if (_currentPatternIndex < 0) return;

            // Example: main pattern playing, then a fill pressed; when the fill ends the flag is
            // true, so the main pattern is reloaded and played. Had the main pattern been stopped,
            // it is reloaded but left stopped.
            if (_isFillPlaying)
            {
                bool resumeMainPattern = _resumeMainPatternAfterFill;
                _isFillPlaying = false;
                _resumeMainPatternAfterFill = false;
                LoadMainPattern(resumeMainPattern);
                _isMainPatternPlaying = resumeMainPattern;
                return;
            }

            // Repeat is turned off in Start, so a finished main pattern comes back only through
            // this reload and plays again only if it was playing.
            LoadMainPattern(_isMainPatternPlaying);
        }

        private void LoadMainPattern(bool play)
        {
            midiFileManager.LoadMidiFile(_currentPatternIndex);
            midiFileManager.ChangeTempo(transpose.tempo);
            if (play)
            {
                midiFileManager.Play();
            }
        }

        public void OnPlayStatusChanged(int status)
        {
            if (status == (int)PlayStatus.Stop)
            {
                ResetToStoppedMainPattern();
            }
            else
            {
                // Play while a fill is running does not count as main pattern playback, and any
                // other non-stop status clears the flag.
                _isMainPatternPlaying = status == (int)PlayStatus.Play && !_isFillPlaying;
            }
        }

        private void ResetToStoppedMainPattern()
        {
            _isFillPlaying = false;
            _resumeMainPatternAfterFill = false;
            _isMainPatternPlaying = false;

            if (_currentPatternIndex >= 0)
            {
                LoadMainPattern(false);
            }
        }

        public void OnButtonClicked(Button button)
        {
            if (button.name == "PatternListButton")
            {
                AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
                patternListPanel.SetVisible(true);
                playButton.onClick.Invoke();
            }
        }

        public void OnReturnTo()
        {
            AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
            if (_cursor3D_Drawer)
            {
                _cursor3D_Drawer.RemoveCursor3D_Object();
            }
            // Fades only when an object named FadeManager exists in the scene; otherwise it loads
            // the title scene at once.
            if (GameObject.Find("FadeManager") != null)
            {
                FadeManager.Instance.LoadScene("TitleScene", 1.0f);
            }
            else
            {
                SceneManager.LoadScene("TitleScene");
            }
        }

        public void OnScreenshoted()
        {
            DateTime dt = DateTime.Now;
            // The timestamp has one-second resolution, so two screenshots in the same second get
            // the same name.
            string timeStamp = dt.ToString("yyyyMMddHHmmss");
            string givenName = SceneManager.GetActiveScene().name + "_" + timeStamp;
            _shortcutManager.TakeScreenshot(datas.dataDir, givenName);
        }
    }
}
