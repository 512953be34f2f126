using Panels;
using RhythmMachine;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The drum machine: RhythmMachineDirector with the shared play parts (its MidiFileManager plays
    /// the pattern files of StreamingAssets/Midis through the MidiExternalPlayer), the pattern
    /// database, the eight pads (Pad0 … Pad7, each with a normal and a glow sprite) and the fill
    /// buttons (Fill0 … Fill3) under RhythmMachine, the pattern name (PatternNameText) and the
    /// PatternListButton, items, transpose (only its BPM panel), the controller (PlayButton,
    /// StopButton) and the pattern list (PatternListPanel: its cover and list panels, the items
    /// PatternItem0 … and CloseButton).
    /// </summary>
    public static void RhythmMachineScene()
    {
        var p = PlayBase(withExternalPlayer: true);
        // Drum patterns carry no chords.
        p.chordText.gameObject.SetActive(false);
        var director = new GameObject("RhythmMachineDirector").AddComponent<RhythmMachineDirector>();
        var patternDBManager = new GameObject("PatternDBManager").AddComponent<PatternDBManager>();

        var patternNameText = Compose.Text("PatternNameText", p.canvas, "", 0, 420, 600, 100);
        Compose.Button("PatternListButton", p.canvas, director.OnButtonClicked, 420, 420, 160, 100, "≡");

        // Two rows of four pads above a row of fill buttons; RhythmMachine tells them apart by their
        // place in its arrays, pad i playing the pattern's pad_i note.
        var machineObject = Compose.UI("RhythmMachine", p.canvas, 0, 0, 1240, 860);
        var machine = machineObject.AddComponent<RhythmMachine.RhythmMachine>();
        var pads = new Button[8];
        var normal = new Sprite[8];
        var glow = new Sprite[8];
        for (int i = 0; i < pads.Length; i++)
        {
            normal[i] = Compose.Blank($"Pad{i}Normal");
            glow[i] = Compose.Blank($"Pad{i}Glow");
            pads[i] = Compose.Button($"Pad{i}", machineObject.transform, -450 + i % 4 * 300, 250 - i / 4 * 300, 260, 260, (i + 1).ToString());
            pads[i].image.sprite = normal[i];
            var pad = pads[i];
            pad.onClick.AddListener(() => machine.OnRhythmButtonClicked(pad));
        }
        var fills = new Button[4];
        for (int i = 0; i < fills.Length; i++)
        {
            fills[i] = Compose.Button($"Fill{i}", machineObject.transform, -450 + i * 300, -300, 260, 100, $"FILL {i + 1}");
            var fill = fills[i];
            fill.onClick.AddListener(() => machine.OnFillButtonClicked(fill));
        }
        machine.Set("rhythmMachineDirector", director)
            .Set("rhythmButtons", pads)
            .Set("normalRhythmButtonSprites", normal)
            .Set("glowRhythmButtonSprites", glow)
            .Set("fillButtons", fills)
            .Set("midiStreamManager", p.midiStreamManager);

        // Items.Init needs every toggle button, but a drum machine has no melody and no navi lamps:
        // those two stay hidden; sustain, click-only and panic act on the pads.
        var items = ComposeItems(p);
        items.transform.Find("MelodyButton").gameObject.SetActive(false);
        // Only the tempo is changed here: the key panel stays hidden.
        var transpose = ComposeTranspose(p);
        ((GameObject)transpose.Get("keyPanel")).SetActive(false);
        var controller = ComposeController(p, withPause: false);

        // The pattern list lies over everything: a cover that dims the screen, then the list.
        var listRoot = Compose.UI("PatternListPanel", p.canvas, 0, 0, 1920, 1080);
        listRoot.AddComponent<CanvasGroup>();
        var patternListPanel = listRoot.AddComponent<PatternListPanel>();
        var cover = Compose.Image("CoverPanel", listRoot.transform, 0, 0, 1920, 1080).gameObject;
        cover.AddComponent<CanvasGroup>();
        var coverPanel = cover.AddComponent<Panel>();
        cover.SetActive(false);
        var list = Compose.Image("ListPanel", listRoot.transform, 0, 0, 800, 900).gameObject;
        list.AddComponent<CanvasGroup>();
        var listPanel = list.AddComponent<Panel>();
        var content = Compose.UI("Content", list.transform, 0, 0, 800, 900);
        var template = Compose.Button("PatternItem", content.transform, 0, 350, 700, 100);
        Compose.Text("NameText", template.transform, "", 0, 0, 600, 100);
        Compose.Image("Checkmark", template.transform, -310, 0, 60, 60);
        Compose.DwellSlider(template);
        template.gameObject.SetActive(false);
        Compose.Button("CloseButton", list.transform, patternListPanel.OnButtonClicked, 0, -380, 300, 100, "×");
        list.SetActive(false);
        var recycler = list.AddComponent<FM.PatternListRecyclerView>()
            .Set("patternListPanel", patternListPanel)
            .Set("itemTemplate", template)
            .Set("content", (RectTransform)content.transform);
        patternListPanel.Set("patternListPanel", listPanel)
            .Set("coverPanel", coverPanel)
            .Set("rhythmMachineDirector", director);

        director.Set("soundFontManager", p.soundFontManager)
            .Set("midiFileManager", p.midiFileManager)
            .Set("patternDBManager", patternDBManager)
            .Set("items", items)
            .Set("transpose", transpose)
            .Set("controller", controller)
            .Set("patternListPanel", patternListPanel)
            .Set("sceneLoader", p.sceneLoader)
            .Set("patternNameText", patternNameText)
            .Set("patternListRecyclerView", recycler)
            .Set("rhythmMachine", machine)
            .Set("playButton", controller.transform.Find("PlayButton").GetComponent<Button>())
            .Set("stopButton", controller.transform.Find("StopButton").GetComponent<Button>());

        machineObject.Listen(Compose.Event<GameEventWithInt>("FileNoteOn"), machine.OnFileNoteOn);
        machineObject.Listen(Compose.Event<GameEventWithInt>("FileNoteOff"), machine.OnFileNoteOff);
        var d = director.gameObject;
        d.Listen(Compose.Event("MidiExternalFinish"), director.OnMidiExternalFinished);
        d.Listen(Compose.Event<GameEventWithInt>("PlayStatusChange"), director.OnPlayStatusChanged);
        d.Listen(Compose.Event<GameEventWithBool>("ClickOnlyPlayable"), director.OnClickOnlyPlayabled);
        d.Listen(Compose.Event("SoundFontLoad"), director.OnSoundFontLoaded);
        ListenSystem(d, director.OnReturnTo, director.OnScreenshoted);
    }
}
