using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AudioManager;
using LocaleManager;
using static LocaleManager.LocaleManager;
using FM;

namespace MusicSelect
{
    /// <summary>
    /// 楽曲選択シーンのディレクター
    /// </summary>
    public class MusicSelectDirector : MonoBehaviour
    {
        #region Jsonに定義するパラメータ //*********************************************************
        /// <summary>
        /// Not serialized by Unity; it is given to sceneLoader in Start and carries the chosen song
        /// into the next scene.
        /// </summary>
        [NonSerialized]
        [Header("Parameter")]
        public Datas datas = new Datas();
        #endregion //*******************************************************************************

        #region インスペクタから //*****************************************************************
        [Header("Assets")]
        [SerializeField]
        private MusicListRecyclerView musicListRecyclerView;
        [SerializeField]
        private MusicInfo.MusicInfo musicInfo;
        [SerializeField]
        private MusicDBManager musicDBManager;
        [SerializeField]
        private Locales locales;
        [SerializeField]
        private SceneLoader sceneLoader;  
        #endregion //*******************************************************************************

        /// <summary>
        /// Parallel arrays indexed by list position, the same positions OnMusicListClicked
        /// receives.
        /// </summary>
        private MusicDBManager.MusicInfos _musicInfos;
        private HelpSystem.ShortcutManager _shortcutManager;
        /// <summary>
        /// Built in Start with one entry per song in _musicInfos order, so a list position indexes
        /// them directly.
        /// </summary>
        string[] _titles;
        string[] _copyrights;


        #region Unity標準 //************************************************************************
        private void Start()
        {
            sceneLoader.datas = datas;
            _shortcutManager =FindAnyObjectByType<HelpSystem.ShortcutManager>();

            // モード・言語の設定
            locales.SetModeText((int) datas.mode, (int) datas.locale);
            locales.SetLocale((int) datas.locale);
            
            // 楽曲の読み込み
            string path = Path.Combine(Application.streamingAssetsPath, "SampleMusicInfos.sqlite");
            _musicInfos = musicDBManager.GetMusicInfos(path);
            _titles = new string [_musicInfos.ids.Length];

            // Sample songs get a smaller suffix in the current language, and other songs show
            // their stored title.
            for(int i = 0; i < _musicInfos.ids.Length; i++)
            {
                // サンプル曲のタイトルに（サンプル）を追加
                if(_musicInfos.isSamples[i])
                {
                    if(datas.locale == Locale.Jp)
                    {
                        _titles[i] = _musicInfos.jpTitles[i] + "<size=-20>（サンプル）</size>";
                    }
                    else if(datas.locale == Locale.En)
                    {
                        _titles[i] =  _musicInfos.enTitles[i] + "<size=-20> (sample) </size>";
                    }
                }
                // Other songs show their title as it is stored.
                else if(datas.locale == Locale.Jp)
                {
                    _titles[i] = _musicInfos.jpTitles[i];
                }
                else if(datas.locale == Locale.En)
                {
                    _titles[i] = _musicInfos.enTitles[i];
                }
            }

            // 言語
            if(datas.locale == Locale.Jp)
            {
                // This is the database's array itself, indexed like the titles.
                _copyrights = _musicInfos.jpCopyrights;
            }
            else if(datas.locale == Locale.En)
            {
                _copyrights = _musicInfos.enCopyrights;
            }
            
            // musicListに設定（タイトル表示）
            musicListRecyclerView.SetList(_titles, _copyrights);

            // BGMの再生と楽曲情報の表示
            if(!BGMManager.Instance.IsPlaying())
            {
                // Starts the selection music only if nothing is playing, so music already running
                // is not restarted.
                BGMManager.Instance.Play("BGM/maou_bgm_acoustic41", 0.5f, 0, 1.0f);
                // The track caption is shown together with the newly started music.
                musicInfo.Init("昼下がりのカフェ", "作曲：森田交一");
                musicInfo.InOut();
            }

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

        #endregion //*******************************************************************************

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// MusicListがクリックされたときの処理
        /// </summary>
        public void OnMusicListClicked(int position)
        {
            SEManager.Instance.Play("SE/PushDesitionButton29");

            // 次のシーンに渡す情報
            datas.musicInfo.id = _musicInfos.ids[position];
            // Every field is read at the clicked position; the title keeps its sample markup and
            // locale from Start.
            datas.musicInfo.name = _musicInfos.names[position];
            datas.musicInfo.title = _titles[position];
            datas.musicInfo.copyright = _copyrights[position];
            datas.musicInfo.key = _musicInfos.keys[position];
            datas.musicInfo.scaleName = _musicInfos.scaleNames[position];
            datas.musicInfo.bpm = _musicInfos.bpms[position];
            datas.musicInfo.fileName = _musicInfos.fileNames[position];
            datas.musicInfo.melodyCh = _musicInfos.melodyChs[position];
            datas.musicInfo.timeSignatureNumerator = _musicInfos.timeSignatureNumerators[position];
            datas.musicInfo.timeSignatureDenominator = _musicInfos.timeSignatureDenominator[position];
            datas.musicInfo.chordCh = _musicInfos.chordChs[position];
            datas.musicInfo.isSample = _musicInfos.isSamples[position];

            // シーン遷移
            string sceneName = "";
            // The next scene is chosen by the mode set in earlier scenes.
            switch(datas.mode)
            {
                case Datas.Mode.KeyboardPlay:
                    sceneName = "KeyboardPlayScene";
                    break;
                case Datas.Mode.RhythmPlay:
                    sceneName = "RhythmPlayScene";
                    break;
                case Datas.Mode.GuitarPlay:
                    sceneName = "GuitarPlayScene";
                    break;
            }
            // The music fades over one second, matching the one-second scene fade below.
            BGMManager.Instance.FadeOut(1.0f);
            
            // FadeManagerが存在するフォルダーにいない場合に処理が落ちないようにする
            if (GameObject.Find("FadeManager") != null)
            {
                // Uses the fading loader when a FadeManager object exists, and otherwise switches
                // scenes directly.
                FadeManager.Instance.LoadScene(sceneName, 1.0f);
            }
            else
            {
                SceneManager.LoadScene(sceneName);
            }

            // 曲リストを選択できないようにする
            musicListRecyclerView.GetComponent<CanvasGroup>().interactable = false;

        }

        // ReturnTo（TitleScene）ボタンをクリックしたら呼ぶ
        public void OnReturnTo()
        {
            // FadeManagerが存在するフォルダーにいない場合に処理が落ちないようにする
            if (GameObject.Find("FadeManager") != null)
            {
                // Same fallback as the song transition, but without fading the music.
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
            System.DateTime dt = DateTime.Now;
            // Timestamp down to the second, so each shot taken in a new second gets its own name.
            string dtStr = dt.ToString("yyyyMMddHHmmss");
            string fileName = SceneManager.GetActiveScene().name + "_" + dtStr;
            // Saved under datas.dataDir with the scene name as a prefix.
            _shortcutManager.TakeScreenshot(datas.dataDir, fileName);
        }
        #endregion //*******************************************************************************
    }
}
