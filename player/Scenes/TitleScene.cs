using LocaleManager;
using ScriptableEvent;
using Title;
using UnityEngine;

public static partial class SceneCompositions
{
    /// <summary>
    /// The title screen, and the persistent system root the first time: the game's title (in the
    /// chosen language) and a button a mode, which TitleDirector tells apart by name.
    /// </summary>
    public static void TitleScene()
    {
        SystemRoot();
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var canvas = Compose.Canvas("Canvas");
        var titleText = Compose.Text("TitleText", canvas.transform, "とあるゲーム", 0, 300, 1000, 120);

        var sceneLoader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        var locales = new GameObject("Locales").AddComponent<Locales>().Set("titleText", titleText);
        var localeChange = Compose.Event<GameEventWithInt>("LocaleChange");
        locales.gameObject.Listen(localeChange, locales.OnLocaleChanged);

        var director = new GameObject("TitleDirector").AddComponent<TitleDirector>()
            .Set("sceneLoader", sceneLoader)
            .Set("locales", locales);
        director.gameObject.Listen(localeChange, director.OnLocaleChanged);
        director.gameObject.Listen(Compose.Event("Screenshot"), director.OnScreenshoted);

        // Two rows of three: the play modes (which pick a song first) above, the others below.
        var modes = new[]
        {
            ("KeyboardPlayButton", "キーボードプレイ\nKeyboard Play"),
            ("GuitarPlayButton", "ギタープレイ\nGuitar Play"),
            ("RhythmPlayButton", "リズムプレイ\nRhythm Play"),
            ("CodeSequencerButton", "コードシーケンサー\nChord Sequencer"),
            ("MultiThereminButton", "マルチテルミン\nMulti Theremin"),
            ("RhythmMachineButton", "リズムマシン\nRhythm Machine"),
        };
        for (int i = 0; i < modes.Length; i++)
            Compose.Button(modes[i].Item1, canvas.transform, director.OnButtonClicked,
                -450 + i % 3 * 450, 20 - i / 3 * 220, 400, 180, modes[i].Item2);
    }
}
