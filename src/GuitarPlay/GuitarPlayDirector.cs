/*
 * Runs the guitar play scene. Start hands the shared Datas to the scene loader and sets the 3D
 * pick cursor. It then passes the music info's channels, title, time signature and tempo to the
 * MIDI, panel and transpose components, locks the panels and starts loading a sound font.
 * OnSoundFontLoaded completes that startup by unlocking the panels and starting the MIDI file, and
 * after that Update keeps the remaining bar/beat/tick display current. OnChordChanged forwards
 * chord names to NoteLoaps so the strings play the new chord, and the return and screenshot
 * handlers leave the scene or save an image named after it.
 */
using AudioManager;
using Cursor3D;
using HelpSystem;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using NoteDatas;

namespace GuitarPlay
{
    /// <summary>
    /// GuitarPlayDirector実装クラス
    /// </summary>
    public class GuitarPlayDirector : MonoBehaviour
    {
        #region Assets
        [Header("Assets")]
        [SerializeField]
        MidiFileManager midiFileManager;
        [SerializeField]
        SoundFontManager soundFontManager;
        [SerializeField]
        PatchButtons patchButtons;
        [SerializeField]
        CanvasGroup controller;
        [SerializeField]
        Items items;
        [SerializeField]
        Transpose transpose;
        [SerializeField]
        TextMeshProUGUI chordText;
        [SerializeField]
        MusicInfoPanel musicInfoPanel;
        [SerializeField]
        NoteLoaps noteLoaps;
        [SerializeField]
        SceneLoader sceneLoader;

        #endregion
        #region Parameters
        /// <summary>
        /// Not set from the inspector; Start reads its musicInfo for channels, title, time
        /// signature, tempo and file id, and OnScreenshoted uses its dataDir.
        /// </summary>
        [Header("Parameter")]
        [NonSerialized]
        public Datas datas = new Datas();
        #endregion
        #region Members
        Cursor3D_Drawer _cursor3D_Drawer;
        ShortcutManager _shortcutManager;
        #endregion

        /// <summary>
        /// 始まり
        /// </summary>
        void Start()
        {
            datas.mode = Datas.Mode.GuitarPlay;
            sceneLoader.datas = datas;
            _shortcutManager = FindAnyObjectByType<ShortcutManager>();
            _cursor3D_Drawer = FindAnyObjectByType<Cursor3D_Drawer>();
            if (_cursor3D_Drawer)
            {
                // Only when a Cursor3D_Drawer exists in the scene; OnReturnTo removes this cursor
                // object again before the scene changes.
                _cursor3D_Drawer.SetCursor3D_Object("GuitarPick", new Vector2(30, -30), 3000f);
            }
            // The controller stays locked until OnSoundFontLoaded, which unlocks it together with
            // items and transpose through SetPanelsInteractive(true).
            controller.GetComponent<CanvasGroup>().interactable = false;
            // Channels are passed one lower than musicInfo holds them, so a melodyCh of 1 reaches
            // items and the MIDI manager as 0; chordCh and, in OnSoundFontLoaded, the file id are
            // lowered the same way.
            items.SetMelodyChannel(datas.musicInfo.melodyCh - 1);
            midiFileManager.SetMelodyChannel(datas.musicInfo.melodyCh - 1);
            midiFileManager.SetChordChannel(datas.musicInfo.chordCh - 1);
            musicInfoPanel.SetInfos(datas.musicInfo.title, datas.musicInfo.copyright);
            // Shows the remaining time before playback starts; Update refreshes it each frame
            // while playing, with the same time signature and flags.
            musicInfoPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator, true, true));
            transpose.SetIsOctaveShift(true);
            transpose.SetBPM(datas.musicInfo.bpm);
            SetPanelsInteractive(false);
            // Loading starts here, and the panels locked just above stay locked until
            // OnSoundFontLoaded runs.
            soundFontManager.Init(1);
            SetDwellSliderActive();
        }

        /// <summary>
        /// ドウェルスライダーの表示を切替え
        /// </summary>
        void SetDwellSliderActive()
        {
            // Does nothing when no sceneLoader is assigned.
            if (sceneLoader != null)
            {
                bool isActive;
                // If reading DwellSliderVisibility.IsActive throws, the slider is shown, because
                // isActive falls back to true.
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

        /// <summary>
        /// サウンドフォント読込後すぐ
        /// </summary>

        public void OnSoundFontLoaded()
        {
            // items is initialised before the panels are unlocked, and the file is loaded before
            // Play; with a musicInfo id of 3 the manager loads index 2.
            items.Init();
            SetPanelsInteractive(true);
            midiFileManager.LoadMidiFile(datas.musicInfo.id - 1);
            midiFileManager.Play();
        }

        /// <summary>
        /// 全パネルのインタラクティブを切替え
        /// </summary>
        void SetPanelsInteractive(bool isInteractive)
        {
            items.GetComponent<CanvasGroup>().interactable = isInteractive;
            controller.interactable = isInteractive;
            transpose.GetComponent<CanvasGroup>().interactable = isInteractive;
        }

        /// <summary>
        /// 更新
        /// </summary>
        void Update()
        {
            // While GetIsPlaying is false the display is not refreshed and keeps the last time
            // shown.
            if (midiFileManager.GetIsPlaying() && midiFileManager != null && midiFileManager.GetIsPlaying())
            {
                musicInfoPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator, true, true));
            }
        }

        /// <summary>
        /// 再生ステータス変更（0:再生,1:一時停止,2:停止)
        /// </summary>
        public void OnPlayStatusChanged(int statusNo)
        {
            // Only a stop clears the chord label; play and pause leave the last chord shown.
            if (statusNo == (int)PlayStatus.Stop)
            {
                chordText.text = "";
            }
        }

        /// <summary>
        /// ギターのコードが変わった時
        /// </summary>
        public void OnChordChanged(string chordName)
        {
            // String pitches change before the label. chordName must be a root from _notes (or
            // its flat spelling) plus a suffix NoteLoaps knows, and any slash bass.
            noteLoaps.SetChordNotes(chordName);
            chordText.text = chordName;
        }

        /// <summary>
        /// 元のシーンに戻る
        /// </summary>
        public void OnReturnTo()
        {
            SEManager.Instance.Play("SE/PushDesitionButton29", 1, 0);
            if (_cursor3D_Drawer)
            {
                // The pick cursor set in Start is removed before leaving the scene.
                _cursor3D_Drawer.RemoveCursor3D_Object();
            }
            // With a GameObject named FadeManager in the scene the change goes through its fade;
            // otherwise the scene loads at once with no fade.
            if (GameObject.Find("FadeManager") != null)
            {
                FadeManager.Instance.LoadScene("MusicSelectScene", 1.0f);
            }
            else
            {
                SceneManager.LoadScene("MusicSelectScene");
            }
        }

        /// <summary>
        /// スクリーンショットを撮影
        /// </summary>
        public void OnScreenshoted()
        {
            DateTime dt = DateTime.Now;
            // The timestamp runs from year to second in 14 digits, so two shots taken within the
            // same second get the same name.
            var now = dt.ToString("yyyyMMddHHmmss");
            var fileName = SceneManager.GetActiveScene().name + "_" + now;
            // Saved under datas.dataDir through the ShortcutManager found in Start.
            _shortcutManager.TakeScreenshot(datas.dataDir, fileName);
        }
    }
}
