using KeyboardPlay;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>The 25 keys of the note palette and of the keyboard, as their names and labels.</summary>
    private static readonly string[] KeyNames =
    {
        "C4", "C#4", "D4", "D#4", "E4", "F4", "F#4", "G4", "G#4", "A4", "A#4", "B4",
        "C5", "C#5", "D5", "D#5", "E5", "F5", "F#5", "G5", "G#5", "A5", "A#5", "B5", "C6",
    };

    /// <summary>
    /// Playing along a song on the note palette and the keyboard: KeyboardPlayDirector with the
    /// shared play parts, the palette's 25 keys (each with its lamp), the keyboard's 25 buttons,
    /// items, transpose (octave shift), song info, controller and sound buttons.
    /// </summary>
    public static void KeyboardPlayScene()
    {
        var p = PlayBase();
        var director = new GameObject("KeyboardPlayDirector").AddComponent<KeyboardPlayDirector>();

        // The palette: a key is an image the code tints, and its first child image is the lamp
        // the melody lights.
        var palette = Compose.UI("NotePalette", p.canvas, 0, 80, 1500, 400).AddComponent<NotePalette>();
        for (int i = 0; i < KeyNames.Length; i++)
        {
            var key = Compose.Image(KeyNames[i], palette.transform, -720 + i * 60, 0, 56, 400);
            Compose.Image("Lamp", key.transform, 0, 170, 40, 40).enabled = false;
            Compose.Text("Text", key.transform, KeyNames[i], 0, -170, 56, 40);
        }

        // The keyboard shows one height above where it is laid out: Items slides it up at start.
        var keyboardObject = Compose.UI("Keyboard", p.canvas, 0, -560, 1500, 160);
        keyboardObject.AddComponent<CanvasGroup>();
        var keyboard = keyboardObject.AddComponent<KeyboardPlay.Keyboard>();
        for (int i = 0; i < KeyNames.Length; i++)
            Compose.Button(KeyNames[i], keyboardObject.transform, -720 + i * 60, 0, 56, 160, KeyNames[i]);

        // The MIDI mixer shows beside the items; Items parks it off screen to the left at start.
        var midiMixerPanel = ComposeMidiMixerPanel(p.canvas);
        ((RectTransform)midiMixerPanel.transform).anchoredPosition = new Vector2(-480, 0);
        var items = ComposeItems(p, keyboard, midiMixerPanel, withNaviLamp: true);
        var transpose = ComposeTranspose(p);
        var musicInfoPanel = ComposeMusicInfoPanel(p);
        var controller = ComposeController(p);
        var patchButtons = ComposePatchButtons(p);

        palette.Set("keyboardPlayDirector", director).Set("midiStreamManager", p.midiStreamManager)
            .Set("soundFontManager", p.soundFontManager).Set("transpose", transpose).Set("items", items);
        keyboard.Set("midiStreamManager", p.midiStreamManager).Set("keyboardPlayDirector", director)
            .Set("soundFontManager", p.soundFontManager);
        director.Set("midiFileManager", p.midiFileManager)
            .Set("soundFontManager", p.soundFontManager)
            .Set("patchButtons", patchButtons)
            .Set("controller", controller.GetComponent<CanvasGroup>())
            .Set("items", items)
            .Set("transpose", transpose)
            .Set("chordText", p.chordText)
            .Set("musicInfoPanel", musicInfoPanel)
            .Set("notePalette", palette)
            .Set("keyboard", keyboard)
            .Set("sceneLoader", p.sceneLoader);

        var d = director.gameObject;
        d.Listen(Compose.Event<GameEventWithInt>("FileNoteOn"), director.OnNoteOn);
        d.Listen(Compose.Event<GameEventWithInt>("FileNoteOff"), director.OnNoteOff);
        d.Listen(Compose.Event<GameEventWithString>("FileChordChange"), director.OnChordChanged);
        d.Listen(Compose.Event<GameEventWithInt>("PlayStatusChange"), director.OnPlayStatusChanged);
        d.Listen(Compose.Event("SoundFontLoad"), director.OnSoundFontLoaded);
        palette.gameObject.Listen(Compose.Event<GameEventWithBool>("NaviLampEnable"), palette.OnNaviLampEnabled);
        ListenSystem(d, director.OnReturnTo, director.OnScreenshoted);
    }
}
