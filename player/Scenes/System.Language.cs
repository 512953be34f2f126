using ScriptableEvent;
using UnityEngine;

public static partial class SceneCompositions
{
    /// <summary>
    /// The language module under the system root: LocaleManager with its panel (the label
    /// "LanguageText" and the dropdown "LanguageDropdown": 0 日本語, 1 English), shown only on the
    /// title screen. A change is saved and raised through the LocaleChange event.
    /// </summary>
    static partial void ComposeLanguage(Transform root, Transform canvas)
    {
        var localeManager = Compose.UI("LocaleManager", root).AddComponent<LocaleManager.LocaleManager>();

        // Top left of the screen, out of the way of the mode buttons.
        var panel = Compose.Image("LanguagePanel", canvas, -700, 470, 460, 80).gameObject;
        var languageText = Compose.Text("LanguageText", panel.transform, "言語", -130, 0, 180, 60);
        var dropdown = Compose.Dropdown("LanguageDropdown", panel.transform, 90, 0, 240, 60, "日本語", "English");
        dropdown.onValueChanged.AddListener(localeManager.OnDropdownValueChanged);

        localeManager
            .Set("localeChange", Compose.Event<GameEventWithInt>("LocaleChange"))
            .Set("localeDropdown", dropdown)
            .Set("languageText", languageText)
            .Set("languagePanel", panel)
            .Set("languagePanelShowScenes", new[] { "TitleScene" });
    }
}
