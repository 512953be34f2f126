using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using GuitarPlay;
using FM;
using LocaleManager;
using static LocaleManager.LocaleManager;
using AudioManager;
using NoteDatas;

namespace MultiTheremin
{
    /// <summary>
    /// ディレクター
    /// </summary>
    public class MultiThereminDirector : MonoBehaviour
    {
        #region Jsonに定義するパラメータ //*********************************************************
        /// <summary>
        /// Unity does not serialize this, so it starts as a new Datas and is handed to sceneLoader
        /// in Start; its locale, dataDir and musicInfo drive the titles, screenshots and time
        /// display below.
        /// </summary>
        [NonSerialized]
        [Header("Parameter")]
        public Datas datas = new Datas();
        /// <summary>
        /// Current key as a MIDI note number, 60 for the first tone name; OnKeyChanged transposes
        /// by the difference from this value, so it must always equal the key already applied to
        /// the theremin.
        /// </summary>
        public int keyNo = 60;
        #endregion //***********************************************************************

        #region インスペクタから //*******************************************************************
        [Header("Assets")]
        [SerializeField]
        private SoundFontManager soundFontManager;
        [SerializeField]
        private MidiFileManager midiFileManager;
        [SerializeField]
        private MusicDBManager musicDBManager;
        [SerializeField]
        private Items items;
        [SerializeField]
        private Transpose transpose;
        [SerializeField]
        private Controller controller;
        [SerializeField]
        private MusicPlayPanel musicPlayPanel;
        [SerializeField]
        private TextMeshProUGUI chordText;
        [SerializeField]
        private GameObject[] modePanels;
        [SerializeField]
        private Button modeButton;
        [SerializeField]
        private Sprite[] modeButtonIcons;
        [SerializeField]
        private ThereminController thereminController;
        [SerializeField]
        private SceneLoader sceneLoader;    
        #endregion //*******************************************************************************

        /// <summary>
        /// May be null when the scene has no cursor drawer, so every use checks it first.
        /// </summary>
        private Cursor3D.Cursor3D_Drawer _cursor3D_Drawer;
        private HelpSystem.ShortcutManager _shortcutManager;
        /// <summary>
        /// Index into both modePanels and modeButtonIcons; the mode button toggles it between 0 and
        /// 1, and mode 1 also shows the BPM panel and melody button.
        /// </summary>
        private int _currentMode;
        private MusicDBManager.MusicInfos _musicInfos;
        /// <summary>
        /// Index into every parallel array of _musicInfos for the song loaded last.
        /// </summary>
        private int _playListIndex;

        #region Unity標準 //************************************************************************
        /// <summary>
        /// First method executed at scene start
        /// </summary>
        private void Start()
        {
            // The mode is set before datas is shared with sceneLoader, so the loader sees this
            // scene's mode.
            datas.mode = Datas.Mode.MultiTheremin;
            sceneLoader.datas = datas;
            _shortcutManager =FindAnyObjectByType<HelpSystem.ShortcutManager>();

            _cursor3D_Drawer = FindAnyObjectByType<Cursor3D.Cursor3D_Drawer>();
            // Unity's object truth test, so a destroyed drawer counts as absent too.
            if(_cursor3D_Drawer)
            {
                _cursor3D_Drawer.SetCursor3D_Object("hand_v1_FINAL",new Vector2(0,0),1.7f);
            }

            // 演奏画面を使えなくしておく
            controller.GetComponent<CanvasGroup>().interactable = false;

            // Octave shifting is turned off, and the key slider starts at keyNo's default before
            // any song sets it.
            transpose.SetIsOctaveShift(false);
            transpose.SetKey(keyNo);

      
            // 楽曲の読み込み
            string path = Path.Combine(Application.streamingAssetsPath, "SampleMusicInfos.sqlite");
            // MusicInfos holds parallel arrays, one entry per song, that OnPlayListLoaded reads by
            // playlist index.
            _musicInfos = musicDBManager.GetMusicInfos(path);
          
            // musicListに設定（タイトル表示）
            musicPlayPanel.Init(_musicInfos, (int) datas.locale);

            // UIParts（Canvas）を使用不可能にする
            SetPanelsInteractive(false);

            // SoundFontの読み込み
            soundFontManager.Init(1);

            // プロパティに基づいてスライダーを表示/非表示
            SetDwellSliderActive();
        }

        /// <summary>
        /// プロパティに基づいてスライダーを表示/非表示
        /// </summary>
        private void SetDwellSliderActive()
        {
            if (sceneLoader != null)
            {
                bool isActive;
                // If reading the visibility property throws for any reason, the slider is shown.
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
        /// SoundFontのロードが完了したら呼ぶ
        /// </summary>
        public void OnSoundFontLoaded()
        {
            // 鍵盤の初期化処理
            items.Init();

            // UIParts（Canvas）を使えるようにする
            SetPanelsInteractive(true);

            // クリックしたときだけ音が鳴ないようにする設定を解除
            OnClickOnlyPlayabled(false);

            // MelodyModeを表示する
            ChangeMode(_currentMode);
        }

        /// <summary>
        /// Covers the item, mode-panel, mode-button and transpose controls, but not the controller
        /// canvas, which unlocks only after a song is loaded.
        /// </summary>
        private void SetPanelsInteractive(bool isInteractive)
        {
            items.GetComponent<CanvasGroup>().interactable = isInteractive;
            foreach(GameObject go in modePanels)
            {
                go.GetComponent<CanvasGroup>().interactable = isInteractive;
            }
            modeButton.interactable = isInteractive;
            transpose.GetComponent<CanvasGroup>().interactable = isInteractive;
        }

        /// <summary>
        /// Transposeから呼ばれる。キー（オーディオファイルのキー-元のキー）が変更されたときの処理
        /// </summary>
        public void OnKeyChanged(int kn)
        {
            // Example: keyNo 60 and kn 62 give dif 2, so the melody moves up two semitones; keyNo
            // then becomes 62, and a later change to 59 gives -3.
            int dif = kn - keyNo;
            // メロディの移調
            thereminController.TransposeBySemitone(dif);

            // 保持
            keyNo = kn;
        }


        /// <summary>
        /// Buttonから呼ばれる。クリックしたときだけ音が鳴るかどうか
        /// </summary>
        public void OnClickOnlyPlayabled(bool isClickOnlyPlayable)
        {
            // OnSoundFontLoaded passes false here, so notes sound without holding a click until a
            // button turns it on.
            thereminController.SetHoldToPlay(isClickOnlyPlayable);
        }

        /// <summary>
        /// musicPlayPanelから呼ばれる。再生停止状態が変更されたときの処理
        /// </summary>
        public void OnPlayStatusChanged(int statusNo)
        {
            // The chord name is cleared only on stop, so it stays visible while playback is
            // paused.
            if(statusNo == (int)PlayStatus.Stop)
            {
                chordText.text = "";
            }
        }

        /// <summary>
        /// Update method called every frame
        /// </summary>
        private void Update()
        {    
            // 楽曲が再生中なら残り時間の更新
            if(midiFileManager.GetIsPlaying() && midiFileManager != null && midiFileManager.GetIsPlaying())
            {
                // Uses the time signature stored by OnPlayListLoaded.
                musicPlayPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator)); 
            }
        }

        /// <summary>
        /// モード変更
        /// </summary>
        private void ChangeMode(int currentMode)
        {
            // Only the panel whose index equals the mode stays active.
            for(int i = 0; i < modePanels.Length; i++)
            {
                modePanels[i].SetActive(i == currentMode);
            }

            // The BPM panel and melody button appear only in mode 1.
            transpose.SetBPMPanelVisible(currentMode == 1);
            items.SetMelodyButtonVisible(currentMode == 1);

            // モードボタンのアイコン更新
            modeButton.GetComponent<UnityEngine.UI.Image>().sprite = modeButtonIcons[currentMode];
        }

        /// <summary>
        /// コードネーム変更
        /// </summary>
        public void OnChordChanged(string chord)
        {
            chordText.text = chord;
        }

        /// <summary>
        /// Called with the index of the chosen playlist entry; it resets playback, applies that
        /// song's settings and loads its MIDI data.
        /// </summary>
        public void OnPlayListLoaded(int playListIndex)
        {
            // 再生中なら止める
            midiFileManager.Stop();

            // コード表示を消去
            chordText.text = "";

            // playListIndex（_musicInfos(DBから読み込んだ値)のインデックス）の保持
            _playListIndex = playListIndex;

            // メロディCHの読み込み
            int melodyCh = _musicInfos.melodyChs[_playListIndex] - 1;
            // The database stores channels from 1, so a stored 1 becomes channel 0 for the items
            // and MIDI manager.
            items.SetMelodyChannel(melodyCh);
            midiFileManager.SetMelodyChannel(melodyCh);
            midiFileManager.SetChordChannel(_musicInfos.chordChs[_playListIndex] - 1);

            // テンポ値の読み込みとスライダーへの反映
            transpose.SetBPM(_musicInfos.bpms[_playListIndex]);
  
            // 言語
            // titlesの設定
            string[] titles = new string[_musicInfos.ids.Length];
            // Titles are built for every song, but only the current index is shown; sample songs
            // get a smaller suffix in the current language.
            for(int i = 0; i < _musicInfos.ids.Length; i++)
            {
                if(_musicInfos.isSamples[i])
                {
                    if(datas.locale == Locale.Jp)
                    {
                        titles[i] = _musicInfos.jpTitles[i] + "<size=-20>（サンプル）</size>";
                    }
                    else if(datas.locale == Locale.En)
                    {
                        titles[i] =  _musicInfos.enTitles[i] + "<size=-20> (sample) </size>";
                    }
                 }
                // Other songs show their title as it is stored.
                else if(datas.locale == Locale.Jp)
                {
                    titles[i] = _musicInfos.jpTitles[i];
                }
                else if(datas.locale == Locale.En)
                {
                    titles[i] = _musicInfos.enTitles[i];
                }
            }

            // copyrightsの設定
            string[] copyrights = null;
            if(datas.locale == Locale.Jp)
            {
                copyrights = _musicInfos.jpCopyrights;
            }
            else if(datas.locale == Locale.En)
            {
                copyrights = _musicInfos.enCopyrights;
            }

            // タイトルと著作権表示の設定
            musicPlayPanel.SetInfos(titles[_playListIndex],  copyrights[_playListIndex]);

            // プロパティデータの導出
            int keyNoByName = Array.IndexOf(new ChordGenerator().ToneNames, _musicInfos.keys[_playListIndex]) + 60;
            
            // 移調処理とスライダーへの反映
            OnKeyChanged(keyNoByName);
            // The key comes from the song's tone name: index 2 in ToneNames gives 62, and a name
            // not in the list gives 59. OnKeyChanged has already set keyNo, so this only moves the
            // slider to match.
            transpose.SetKey(keyNo);


            // 楽曲（MIDI）の読み込み
            midiFileManager.LoadMidiFile(_musicInfos.ids[_playListIndex] - 1);

            // 楽曲の読み込みが終了したら演奏画面を使えるようにする
            controller.GetComponent<CanvasGroup>().interactable = true;

            // TimeMeter（演奏小節数の表示）の更新
            datas.musicInfo.timeSignatureNumerator = _musicInfos.timeSignatureNumerators[_playListIndex];
            // Stored so Update can format the remaining time with the same time signature.
            datas.musicInfo.timeSignatureDenominator = _musicInfos.timeSignatureDenominator[_playListIndex];
            // Shows the full length at once, before playback starts.
            musicPlayPanel.SetTime(midiFileManager.GetRemainingBarBeatTickString(datas.musicInfo.timeSignatureNumerator, datas.musicInfo.timeSignatureDenominator));    
        }

        /// <summary>
        /// ButtonからButtonの名前（Button名）を引数にしてOnClickを呼ぶと全てのButtonでコールバックが発生する
        /// Buttonごとに処理を区別する必要があるため、一つの関数にButtonを渡して分岐処理にしている
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            // Only the button named "ModeButton" is handled, and other names do nothing.
            if(button.name == "ModeButton")
            {
                SEManager.Instance.Play("SE/PushDesitionButton29");
                // Switches between mode 0 and mode 1.
                _currentMode = (_currentMode == 0) ? 1 : 0;
                ChangeMode(_currentMode);
            }
        }

        // ReturnTo（TitleScene）ボタンをクリックしたら呼ぶ
        public void OnReturnTo()
        {
            SEManager.Instance.Play("SE/PushDesitionButton29");

            // Handの表示/非表示切替処理のために追加
            if(_cursor3D_Drawer)
            {
                // The hand cursor is removed before the scene change.
                _cursor3D_Drawer.RemoveCursor3D_Object();
            }

            // FadeManagerが存在するフォルダーにいない場合に処理が落ちないようにする
            if (GameObject.Find("FadeManager") != null)
            {
                // Fades out through FadeManager when that object exists in the scene, and
                // otherwise loads the title scene at once.
                FadeManager.Instance.LoadScene("TitleScene", 1.0f);
            }
            else
            {
                SceneManager.LoadScene("TitleScene");
            }
        }

        // スクリーンショットボタンをクリックしたら呼ぶ
        public void OnScreenshoted()
        {
            // スクリーショット
            DateTime dt = DateTime.Now;
            // A timestamp down to the second keeps file names from clashing unless two shots fall
            // within the same second.
            string dtStr = dt.ToString("yyyyMMddHHmmss");
            string fileName = SceneManager.GetActiveScene().name + "_" + dtStr;
            // The image is written under datas.dataDir as the scene name, an underscore and the
            // timestamp.
            _shortcutManager.TakeScreenshot(datas.dataDir, fileName);
        }
        #endregion //*******************************************************************************
    }
}
