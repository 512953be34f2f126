/*
 * Runs the keyboard-play scene. Start marks the shared data as keyboard-play mode, sets up
 * channels, transpose and the info panel, locks every panel, and starts loading the sound font.
 * OnSoundFontLoaded then builds the keyboard, unlocks the panels, loads and plays the MIDI file,
 * and stores the pitch offset that the note-on and note-off callbacks subtract before lighting the
 * note palette. Chord changes reset the palette to scale and chord notes, and each frame refreshes
 * the remaining-time display while playback runs. It also leaves for the music selection scene and
 * saves screenshots.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using HelpSystem;
using Cursor3D;
using NoteDatas;

namespace KeyboardPlay
{
    public class KeyboardPlayDirector : MonoBehaviour
    {
        [NonSerialized] [Header("Parameter")]
        public Datas datas = new ();
        [Header("Assets")] 
        [SerializeField] private MidiFileManager midiFileManager;
        [SerializeField] private SoundFontManager soundFontManager;
        [SerializeField] private PatchButtons patchButtons;
        [SerializeField] private CanvasGroup controller;
        [SerializeField] private Items items;
        [SerializeField] private Transpose transpose;
        [SerializeField] private TextMeshProUGUI chordText;
        [SerializeField] private MusicInfoPanel musicInfoPanel;
        [SerializeField] private NotePalette notePalette;
        [SerializeField] private Keyboard keyboard;
        [SerializeField] private SceneLoader sceneLoader;

        private ShortcutManager _shortcutManager;
        private Cursor3D_Drawer _cursor3D_Drawer;
        /// <summary>
        /// Offset between the melody and the palette's base key; it stays 0 until OnSoundFontLoaded
        /// sets it, so notes before that are shown unshifted.
        /// </summary>
        private int _diff;

        private void Start()
        {
            datas.mode = Datas.Mode.KeyboardPlay;
            sceneLoader.datas = datas;

            _shortcutManager = GameObject.FindAnyObjectByType<ShortcutManager>();
            _cursor3D_Drawer = GameObject.FindAnyObjectByType<Cursor3D_Drawer>();
            if (_cursor3D_Drawer)
            {
                _cursor3D_Drawer.SetCursor3D_Object("eighth_note", new Vector2(0f, -15f), 100f);
            }
            controller.GetComponent<CanvasGroup>().interactable = false;

            // Subtracting 1 converts the channel numbers in musicInfo to the zero-based form these
            // setters are given.
            items.SetMelodyChannel(datas.musicInfo.melodyCh - 1);
            midiFileManager.SetMelodyChannel(datas.musicInfo.melodyCh - 1);
            midiFileManager.SetChordChannel(datas.musicInfo.chordCh - 1);
            transpose.SetIsOctaveShift(true);
            transpose.SetBPM(datas.musicInfo.bpm);

            musicInfoPanel.SetInfos(datas.musicInfo.title, datas.musicInfo.copyright);
            musicInfoPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator, true, true));

            notePalette.Init(datas.musicInfo);
            notePalette.ResetNaviLamps();

            // Panels stay locked until OnSoundFontLoaded unlocks them, so nothing can be played
            // before the font is ready.
            SetPanelsInteractive(false);

            soundFontManager.Init(1);
            SetDwellSliderActive();
        }

        private void SetDwellSliderActive()
        {
            if (sceneLoader != null)
            {
                bool isActive;
                // If reading the visibility throws, the slider is shown.
                try { isActive = DwellSliderVisibility.IsActive; } catch { isActive = true; }
                sceneLoader.SetDwellSliderActive(isActive);
            }
        }

        public void OnSoundFontLoaded()
        {
            items.Init();
            // Shift 0 keeps the keyboard at its original labels; this relies on Keyboard.Start
            // having already collected the buttons.
            keyboard.MakeKeyboard(0);

            SetPanelsInteractive(true);

            // The file is chosen by musicInfo.id minus 1.
            midiFileManager.LoadMidiFile(datas.musicInfo.id - 1);
            // The offset is taken after the file is loaded and before playback starts, so every
            // note callback during play uses it.
            _diff = midiFileManager.GetDiffFromCenter(datas.musicInfo.melodyCh - 1, notePalette.GetBaseKey());
            midiFileManager.Play();
        }

        private void SetPanelsInteractive(bool isInteractive)
        {
            items.GetComponent<CanvasGroup>().interactable = isInteractive;
            keyboard.GetComponent<CanvasGroup>().interactable = isInteractive;
            notePalette.SetAllNotesInteractive(isInteractive);
            controller.interactable = isInteractive;
            transpose.GetComponent<CanvasGroup>().interactable = isInteractive;
        }

        private void Update()
        {
            // The remaining bar, beat and tick text is refreshed every frame, but only while the
            // file is playing.
            if (midiFileManager.GetIsPlaying() && midiFileManager != null && midiFileManager.GetIsPlaying())
            {
                musicInfoPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator, true, true));
            }
        }
        
        public void OnPlayStatusChanged(int statusNo)
        {
            // Only the stop status clears the chord label; other statuses leave it.
            if (statusNo == (int)PlayStatus.Stop)
            {
                chordText.text = "";
            }
        }

        public void OnNoteOn(int noteNo)
        {
            // For example, with _diff 12 an incoming note 64 lights palette note 52.
            notePalette.SetMelodyNoteOn(noteNo - _diff);
        }

        public void OnNoteOff(int noteNo)
        {
            notePalette.SetMelodyNoteOff(noteNo - _diff);
        }

        public void OnChordChanged(string chordName)
        {
            // All notes are locked first, so notes from the previous chord do not stay enabled,
            // and then the scale and chord notes are set for the new chord.
            notePalette.SetAllNotesInteractive(false);
            notePalette.SetScaleNotes();
            notePalette.SetChordNotes(chordName);
            chordText.text = chordName;
        }

        public void OnReturnTo()
        {
            AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
            if (_cursor3D_Drawer)
            {
                _cursor3D_Drawer.RemoveCursor3D_Object();
            }
            // The fade manager is used for a one-second transition only when its object exists in
            // the scene; otherwise the scene loads at once.
            if (GameObject.Find("FadeManager") != null)
            {
                FadeManager.Instance.LoadScene("MusicSelectScene", 1f);
            }
            else
            {
                SceneManager.LoadScene("MusicSelectScene");
            }
        }

        public void OnScreenshoted()
        {
            var dateTime = DateTime.Now;
            // The stamp runs from year down to seconds, so names sort by time, but two shots in
            // the same second get the same name.
            var dateTimeString = dateTime.ToString("yyyyMMddHHmmss");
            var fileName = SceneManager.GetActiveScene().name + "_" + dateTimeString;
            _shortcutManager.TakeScreenshot(datas.dataDir, fileName);
        }
    }
}
