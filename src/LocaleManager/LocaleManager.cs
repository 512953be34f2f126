/*
 * Holds the current language, restores it from the Settings.es3 save file, and keeps the language
 * label and dropdown in step. Init must be called explicitly; it also subscribes to scene loads,
 * which show languagePanel only in scenes named in languagePanelShowScenes. A dropdown change
 * updates the locale, saves it and raises localeChange with the new index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using TMPro;

namespace LocaleManager {
    public class LocaleManager : MonoBehaviour {
        public enum Locale {
            /// <summary>
            /// Enum values also serve as indexes into languageTexts and the dropdown options, so
            /// their order must match.
            /// </summary>
            Jp,    // 日本語
            En,    // 英語       
        }

        [Header("Asset")]
        [SerializeField] private ScriptableEvent.GameEventWithInt localeChange;
        [SerializeField] private TMP_Dropdown localeDropdown;
        [SerializeField] private TextMeshProUGUI languageText;
        [SerializeField] private GameObject languagePanel;
        [SerializeField] private string[] languagePanelShowScenes;

        [Header("Parameter")]
        public Locale locale;
        [SerializeField] private string[] languageTexts = { "言語", "Language" };
        private readonly Locale _defaultLocale = Locale.Jp;

        public void Init() {
            SceneManager.sceneLoaded += OnSceneLoaded;

            // セーブデータを読み込み、ない場合は初期値0が代入される
            int localeNo;
            try {
                localeNo = ES3.Load("LocaleNo", "Settings.es3", (int)_defaultLocale);
            } catch {
                // 一回も保存していないとロード時にエラーが発生してしまうので、その対策
                localeNo = (int)_defaultLocale;
            }

            // 選択した言語を表示
            languageText.text = languageTexts[localeNo];

            // 選択した言語に合わせてドロップダウンを変更
            localeDropdown.value = localeNo;

            // localeNoに基づいて言語を決定
            locale = (Locale)System.Enum.ToObject(typeof(Locale), localeNo);
        }

        /// <summary>
        /// ドロップダウンが変更された時に呼ばれる関数
        /// </summary>
        public void OnDropdownValueChanged(int value) {
            // 選択した言語を保存
            locale = (Locale)System.Enum.ToObject(typeof(Locale), value);

            // 選択した言語を表示
            languageText.text = languageTexts[value];

            try {
                // Only IOException is caught and logged; if saving fails, the locale is still
                // applied and the event is still raised.
                ES3.Save("LocaleNo", value, "Settings.es3");
            }
            catch (System.IO.IOException e) {
                Debug.LogWarning(e.Message);
            }

            localeChange.Raise(value);
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
            // Unity's null check also catches a destroyed panel, since this handler stays
            // subscribed after Init.
            if (!languagePanel)
                return;

            if (!languagePanelShowScenes.Contains(scene.name)) {
                languagePanel.SetActive(false);
            }
            else {
                languagePanel.SetActive(true);
            }
        }
    }
}
