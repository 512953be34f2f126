using GuitarPlay;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// Strumming along a song on six strings: GuitarPlayDirector with the shared play parts,
    /// NoteLoaps with its six string areas (NoteLoaps/NoteLoap0 … NoteLoap5, the pointer targets,
    /// index i playing the chord voicing's i-th note, 0 the lowest) and in each its drawn string
    /// (Loap0 … Loap5, with a PerlinNoiseShaker), items, transpose (octave shift), song info,
    /// controller and sound buttons (Nylon Guitar chosen first).
    /// </summary>
    public static void GuitarPlayScene()
    {
        var p = PlayBase();
        var director = new GameObject("GuitarPlayDirector").AddComponent<GuitarPlayDirector>();

        // The strings lie across the neck, the lowest (index 0) on top as a player sees them; the
        // area around each is the pointer target, the thin string inside it what shakes.
        var noteLoapsObject = Compose.UI("NoteLoaps", p.canvas, 0, 60, 1400, 600);
        var noteLoaps = noteLoapsObject.AddComponent<NoteLoaps>();
        var areas = new GameObject[6];
        var strings = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            areas[i] = Compose.Image("NoteLoap" + i, noteLoapsObject.transform, 0, 250 - i * 100, 1400, 100).gameObject;
            strings[i] = Compose.Image("Loap" + i, areas[i].transform, 0, 0, 1400, 2 + (5 - i)).gameObject;
            strings[i].AddComponent<PerlinNoiseShaker>();
        }

        var items = ComposeItems(p);
        var transpose = ComposeTranspose(p);
        var musicInfoPanel = ComposeMusicInfoPanel(p);
        var controller = ComposeController(p);
        var patchButtons = ComposePatchButtons(p);
        patchButtons.Set("firstPatchButton", patchButtons.transform.Find("Nylon Guitar").GetComponent<Button>());

        noteLoaps.Set("guitarPlayDirector", director)
            .Set("midiStreamManager", p.midiStreamManager)
            .Set("soundFontManager", p.soundFontManager)
            .Set("noteLoaps", areas)
            .Set("loaps", strings)
            .Set("transpose", transpose)
            .Set("items", items);
        director.Set("midiFileManager", p.midiFileManager)
            .Set("soundFontManager", p.soundFontManager)
            .Set("patchButtons", patchButtons)
            .Set("controller", controller.GetComponent<CanvasGroup>())
            .Set("items", items)
            .Set("transpose", transpose)
            .Set("chordText", p.chordText)
            .Set("musicInfoPanel", musicInfoPanel)
            .Set("noteLoaps", noteLoaps)
            .Set("sceneLoader", p.sceneLoader);

        var d = director.gameObject;
        d.Listen(Compose.Event<GameEventWithString>("FileChordChange"), director.OnChordChanged);
        d.Listen(Compose.Event<GameEventWithInt>("PlayStatusChange"), director.OnPlayStatusChanged);
        d.Listen(Compose.Event("SoundFontLoad"), director.OnSoundFontLoaded);
        ListenSystem(d, director.OnReturnTo, director.OnScreenshoted);
    }
}
