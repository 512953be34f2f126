/*
 * Runs the title scene: Start gives the shared datas to the scene loader, reads the saved language
 * once per run and shows the title in it, and a mode button then writes the chosen mode into datas
 * and opens that mode's scene. The first choice sets _isLoading, which blocks every later button
 * in this scene. The locale event keeps datas.locale in step with the language picked here, and
 * the screenshot event saves into datas.dataDir. The scene change fades through FadeManager when
 * an object of that name is found, or loads at once otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AudioManager;
using static LocaleManager.LocaleManager;

namespace Title
{
    /// <summary>
    /// タイトルシーンのディレクター。モードを選んで次のシーンへ遷移する
    /// </summary>
    public class TitleDirector : MonoBehaviour
    {
        #region Jsonに定義するパラメータ //*********************************************************
        /// <summary>
        /// NonSerialized keeps datas out of the scene file, so it starts as a new Datas unless
        /// other code sets it before Start.
        /// </summary>
        [NonSerialized]
        [Header("Parameter")]
        public Datas datas = new Datas();
        #endregion //*******************************************************************************

        #region インスペクタから //*****************************************************************
        [Header("Assets")]
        [SerializeField]
        private SceneLoader sceneLoader;
        [SerializeField]
        private LocaleManager.Locales locales;
        #endregion //*******************************************************************************

        private LocaleManager.LocaleManager _localeManager;
        private HelpSystem.ShortcutManager _shortcutManager;
        /// <summary>
        /// Set once a mode is chosen, so a second click during the fade does not load twice.
        /// </summary>
        private bool _isLoading;

        #region Unity標準 //************************************************************************
        private void Start()
        {
            sceneLoader.datas = datas;
            // Looked up by type; OnScreenshoted is the only method here that uses it.
            _shortcutManager = FindAnyObjectByType<HelpSystem.ShortcutManager>();

            // The language module lives under the kept system root, so it is looked up rather
            // than referenced: a reloaded title's own copy is destroyed on load.
            _localeManager = FindAnyObjectByType<LocaleManager.LocaleManager>();
            if (_localeManager)
            {
                // 初回起動時のみ保存された言語を読み込む
                if (!datas.isBooted)
                {
                    _localeManager.Init();
                }
                // Copied on every Start, not only the first, so a language changed in another
                // scene is picked up on return.
                datas.locale = _localeManager.locale;
            }

            // The flag travels with datas, so returning to the title does not run Init again.
            datas.isBooted = true;

            // 言語の設定（タイトルに戻ったときも選んだ言語で表示する）
            locales.SetLocale((int) datas.locale);
        }
        #endregion //*******************************************************************************

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// モードボタンがクリックされたときの処理（ボタン名で分岐）
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            // Nothing in this class clears _isLoading, so after one choice every button is ignored
            // for the rest of this scene.
            if (_isLoading)
            {
                return;
            }

            // Branches on the clicked object's name, so a button whose name matches no case falls
            // to default and does nothing.
            switch (button.name)
            {
                case "KeyboardPlayButton":
                    SelectMode(Datas.Mode.KeyboardPlay);
                    break;
                case "GuitarPlayButton":
                    SelectMode(Datas.Mode.GuitarPlay);
                    break;
                case "RhythmPlayButton":
                    SelectMode(Datas.Mode.RhythmPlay);
                    break;
                case "CodeSequencerButton":
                    SelectMode(Datas.Mode.CodeSequencer);
                    break;
                case "MultiThereminButton":
                    SelectMode(Datas.Mode.MultiTheremin);
                    break;
                case "RhythmMachineButton":
                    SelectMode(Datas.Mode.RhythmMachine);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 言語が変更されたときに呼ばれる（localeChangeイベントから）
        /// </summary>
        public void OnLocaleChanged(int localeNo)
        {
            // Stored in datas so the next scene shows this language; when the language module
            // exists, Start reads the locale from it instead.
            datas.locale = (Locale)localeNo;
        }

        /// <summary>
        /// スクリーンショットのショートカットが押されたときに呼ばれる（Screenshotイベントから）
        /// </summary>
        public void OnScreenshoted()
        {
            // The scene name, an underscore and the local time as 14 digits from year down to
            // second, so two shots in the same second get the same name.
            string fileName = SceneManager.GetActiveScene().name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            _shortcutManager.TakeScreenshot(datas.dataDir, fileName);
        }
        #endregion //*******************************************************************************

        private void SelectMode(Datas.Mode mode)
        {
            SEManager.Instance.Play("SE/PushDesitionButton29");
            // Set before the load starts, so the direct SceneManager path also ignores clicks for
            // the rest of this frame.
            _isLoading = true;

            // 次のシーンに渡す情報
            datas.mode = mode;

            // The three play modes pick a song first; the others open their own scene.
            string sceneName = "";
            // A mode without a case here leaves sceneName empty.
            switch (mode)
            {
                case Datas.Mode.KeyboardPlay:
                case Datas.Mode.GuitarPlay:
                case Datas.Mode.RhythmPlay:
                    sceneName = "MusicSelectScene";
                    break;
                case Datas.Mode.CodeSequencer:
                    sceneName = "CodeSequencerScene";
                    break;
                case Datas.Mode.MultiTheremin:
                    sceneName = "MultiThereminScene";
                    break;
                case Datas.Mode.RhythmMachine:
                    sceneName = "RhythmMachineScene";
                    break;
            }

            // FadeManagerが存在するフォルダーにいない場合に処理が落ちないようにする
            if (GameObject.Find("FadeManager") != null)
            {
                // The 1.0 is for each half: one second to fade out, one to fade in; FadeManager
                // ignores a request made while it is fading.
                FadeManager.Instance.LoadScene(sceneName, 1.0f);
            }
            else
            {
                // Without the fade object the scene swaps at the end of this frame with no cover.
                SceneManager.LoadScene(sceneName);
            }
        }
    }
}
