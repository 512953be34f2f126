/*
 * Runs the play-along scene for one chosen song. It reads the song's settings from
 * datas.musicInfo, sets channels, the info panel and the tempo, and keeps controls locked until
 * the sound font loads; it then loads and plays the song's MIDI file. While the song plays, Update
 * redraws the remaining bar, beat and tick each frame. The chord text follows chord events and
 * clears on stop, and returning goes to the music select scene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Cursor3D;
using HelpSystem;
using AudioManager;
using NoteDatas;

namespace RhythmPlay
{
    public class RhythmPlayDirector : MonoBehaviour
    {
        [NonSerialized]
        [Header("Parameter")]
        public Datas datas = new Datas();

        [Header("Assets")]
        [SerializeField]
        private MidiFileManager midiFileManager;
        [SerializeField]
        private SoundFontManager soundFontManager;
        [SerializeField]
        private CanvasGroup controller;
        [SerializeField]
        private Items items;
        [SerializeField]
        private Transpose transpose;
        [SerializeField]
        private TextMeshProUGUI chordText;
        [SerializeField]
        private MusicInfoPanel musicInfoPanel;
        [SerializeField]
        private SceneLoader sceneLoader;

        private Cursor3D_Drawer _cursor3D_Drawer;
        private ShortcutManager _shortcutManager;
        
        void Start()
        {
            datas.mode = Datas.Mode.RhythmPlay;
            sceneLoader.datas = datas;

            _shortcutManager = FindAnyObjectByType<ShortcutManager>();

            _cursor3D_Drawer = FindAnyObjectByType<Cursor3D_Drawer>();
            if (_cursor3D_Drawer)
            {
                _cursor3D_Drawer.SetCursor3D_Object("DrumSticks", new Vector2(0f, 150f), 50f);
            }

            controller.GetComponent<CanvasGroup>().interactable = false;

            // Channels from musicInfo are shifted down by one before use, so a melodyCh of 10 is
            // passed as 9.
            items.SetMelodyChannel(datas.musicInfo.melodyCh - 1);
            midiFileManager.SetMelodyChannel(datas.musicInfo.melodyCh - 1);
            midiFileManager.SetChordChannel(datas.musicInfo.chordCh - 1);
            musicInfoPanel.SetInfos(datas.musicInfo.title, datas.musicInfo.copyright);
            musicInfoPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator, true, true));
            transpose.SetBPM(datas.musicInfo.bpm);

            SetPanelsInteractive(false);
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
                // If reading IsActive throws anything, the slider is made active.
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
            // The song id is shifted down by one to pick the file, so id 1 loads index 0.
            midiFileManager.LoadMidiFile(datas.musicInfo.id - 1);            
            midiFileManager.Play();
        }

        private void SetPanelsInteractive(bool isInteractive)
        {
            items.GetComponent<CanvasGroup>().interactable = isInteractive;
            controller.interactable = isInteractive;
            transpose.GetComponent<CanvasGroup>().interactable = isInteractive;
        }
      
        void Update()
        {
            if (midiFileManager.GetIsPlaying() &&
                midiFileManager != null &&
                midiFileManager.GetIsPlaying()
            )
            {
                // Redrawn only while playing; when stopped, the last shown time stays.
                musicInfoPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator, true, true));
            }
        }

        public void OnPlayStatusChanged(int statusNo)
        {
            if (statusNo == (int)PlayStatus.Stop)
            {
                // Only Stop clears the chord name; other statuses leave it as is.
                chordText.text = "";
            }
        }

        public void OnChordChanged(string chordName)
        {
            chordText.text = chordName;
        }

        public void OnReturnTo()
        {
            AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
            if (_cursor3D_Drawer)
            {
                _cursor3D_Drawer.RemoveCursor3D_Object();
            }
            // Fades only when an object named FadeManager exists; otherwise it loads the music
            // select scene at once.
            if (GameObject.Find("FadeManager") != null)
            {
                FadeManager.Instance.LoadScene("MusicSelectScene", 1.0f);
            }
            else
            {
                SceneManager.LoadScene("MusicSelectScene");
            }
        }

        public void OnScreenshoted()
        {
            DateTime dt = DateTime.Now;
            // The timestamp has one-second resolution, so screenshots taken in the same second
            // share a name.
            string timeStamp = dt.ToString("yyyyMMddHHmmss");
            string givenName = SceneManager.GetActiveScene().name + "_" + timeStamp;
            _shortcutManager.TakeScreenshot(datas.dataDir, givenName);
        }
    }
}
