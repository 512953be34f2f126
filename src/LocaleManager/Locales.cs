/*
 * Shows the title and the selected mode name in the current language. SetLocale and
 * OnLocaleChanged pick the title by locale index, and SetModeText picks a mode name from the
 * Japanese or English list.
 */
using UnityEngine;
using TMPro;

namespace LocaleManager {
    public class Locales : MonoBehaviour {
        [Header("Assets")]
        [SerializeField] private LocaleManager localeManager;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI modeText;

        [Header("Parameter")]
        [SerializeField] private string[] titleTexts = {
            "とあるゲーム",
            "A Certain Game",
        };

        /// <summary>
        /// Indexed by Datas.Mode, so entries must follow its order: KeyboardPlay, GuitarPlay,
        /// RhythmPlay, CodeSequencer, MultiTheremin, RhythmMachine.
        /// </summary>
        [SerializeField] private string[] jpModeTexts = {
            "キーボードプレイ",
            "ギタープレイ",
            "リズムプレイ",
            "コードシーケンサー",
            "マルチテルミン",
            "リズムマシン",
        };
        /// <summary>
        /// Must keep the same length and order as jpModeTexts, since both are indexed by the same
        /// mode value.
        /// </summary>
        [SerializeField] private string[] enModeTexts = {
            "Keyboard Play",
            "Guitar Play",
            "Rhythm Play",
            "Chord Sequencer",
            "Multi Theremin",
            "Rhythm Machine",
        };

        public void SetLocale(int localeNo) {
            titleText.text = titleTexts[localeNo];
        }

        /// <summary>
        /// 選択したモード名を言語に合わせて表示。locale 0 (Jp) は日本語、それ以外は英語
        /// </summary>
        public void SetModeText(int mode, int locale) {
            // For example, mode 2 with locale 1 shows "Rhythm Play".
            modeText.text = locale == (int)LocaleManager.Locale.Jp ? jpModeTexts[mode] : enModeTexts[mode];
        }

        /// <summary>
        /// Updates only the title; the mode text keeps its language until SetModeText is called
        /// again.
        /// </summary>
        public void OnLocaleChanged(int localeNo) {
            SetLocale(localeNo);
        }
    }
}
