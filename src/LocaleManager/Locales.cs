using UnityEngine;
using TMPro;

namespace LocaleManager {
    public class Locales : MonoBehaviour {
        [Header("Assets")]
        [SerializeField] private LocaleManager localeManager;
        [SerializeField] private TextMeshProUGUI titleText;

        [Header("Parameter")]
        [SerializeField] private string[] titleTexts = {
            "とあるゲーム",
            "A Certain Game",
        };

        /// <summary>
        /// localeNo indexes titleTexts directly, so entries must follow the Locale enum order: Jp
        /// first, then En.
        /// </summary>
        private void SetLocale(int localeNo) {
            titleText.text = titleTexts[localeNo];
        }

        public void OnLocaleChanged(int localeNo) {
            SetLocale(localeNo);
        }
    }
}
