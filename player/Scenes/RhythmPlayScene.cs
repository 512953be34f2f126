using RhythmPlay;
using ScriptableEvent;
using UnityEngine;

public static partial class SceneCompositions
{
    /// <summary>
    /// Drumming along a song: RhythmPlayDirector with the shared play parts, items, the transpose
    /// panel's BPM buttons (its key panel hidden: the rhythm play has no key to shift), song info
    /// with the remaining bars, the chord text and the controller.
    /// </summary>
    public static void RhythmPlayScene()
    {
        var p = PlayBase();
        var director = new GameObject("RhythmPlayDirector").AddComponent<RhythmPlayDirector>();

        var items = ComposeItems(p);
        var transpose = ComposeTranspose(p);
        ((GameObject)transpose.Get("keyPanel")).SetActive(false);
        var musicInfoPanel = ComposeMusicInfoPanel(p);
        var controller = ComposeController(p);

        director.Set("midiFileManager", p.midiFileManager)
            .Set("soundFontManager", p.soundFontManager)
            .Set("controller", controller.GetComponent<CanvasGroup>())
            .Set("items", items)
            .Set("transpose", transpose)
            .Set("chordText", p.chordText)
            .Set("musicInfoPanel", musicInfoPanel)
            .Set("sceneLoader", p.sceneLoader);

        var d = director.gameObject;
        d.Listen(Compose.Event<GameEventWithString>("FileChordChange"), director.OnChordChanged);
        d.Listen(Compose.Event<GameEventWithInt>("PlayStatusChange"), director.OnPlayStatusChanged);
        d.Listen(Compose.Event("SoundFontLoad"), director.OnSoundFontLoaded);
        ListenSystem(d, director.OnReturnTo, director.OnScreenshoted);
    }
}
