using System.Linq;
using FM;
using GuitarPlay;
using MidiPlayerTK;
using Panels;
using ScriptableEvent;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>What every play scene holds: its canvas, scene loader, MIDI players and managers.</summary>
    public class PlayParts
    {
        public Transform canvas;
        public SceneLoader sceneLoader;
        public MidiFileManager midiFileManager;
        public MidiFilePlayer midiFilePlayer;
        public MidiExternalPlayer midiExternalPlayer;
        public MidiStreamManager midiStreamManager;
        public MidiStreamPlayer midiStreamPlayer;
        public SoundFontManager soundFontManager;
        public TextMeshProUGUI chordText;
    }

    /// <summary>
    /// The base of a play scene: camera, event system, canvas, SceneLoader, the MIDI file players
    /// and their MidiFileManager (events FileNoteOn, FileNoteOff, FileChordChange,
    /// MidiExternalFinish), the stream player and its MidiStreamManager, the SoundFontManager
    /// (event SoundFontLoad) and the chord text.
    /// </summary>
    public static PlayParts PlayBase(bool withExternalPlayer = false)
    {
        var p = new PlayParts();
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        p.canvas = Compose.Canvas("Canvas").transform;
        p.sceneLoader = new GameObject("SceneLoader").AddComponent<SceneLoader>();

        var midi = new GameObject("MidiPlayers");
        p.midiFilePlayer = Compose.UI("MidiFilePlayer", midi.transform).AddComponent<MidiFilePlayer>();
        p.midiFilePlayer.MPTK_PlayOnStart = false;
        if (withExternalPlayer)
        {
            p.midiExternalPlayer = Compose.UI("MidiExternalPlayer", midi.transform).AddComponent<MidiExternalPlayer>();
            p.midiExternalPlayer.MPTK_PlayOnStart = false;
        }
        p.midiStreamPlayer = Compose.UI("MidiStreamPlayer", midi.transform).AddComponent<MidiStreamPlayer>();

        p.midiFileManager = Compose.UI("MidiFileManager", midi.transform).AddComponent<MidiFileManager>()
            .Set("midiFilePlayer", p.midiFilePlayer)
            .Set("midiExternalPlayer", p.midiExternalPlayer)
            .Set("fileNoteOn", Compose.Event<GameEventWithInt>("FileNoteOn"))
            .Set("fileNoteOff", Compose.Event<GameEventWithInt>("FileNoteOff"))
            .Set("fileChordChange", Compose.Event<GameEventWithString>("FileChordChange"))
            .Set("midiExternalFinish", Compose.Event("MidiExternalFinish"));
        p.midiStreamManager = Compose.UI("MidiStreamManager", midi.transform).AddComponent<MidiStreamManager>()
            .Set("midiStreamPlayer", p.midiStreamPlayer);
        p.soundFontManager = Compose.UI("SoundFontManager", midi.transform).AddComponent<SoundFontManager>()
            .Set("SoundFontLoad", Compose.Event("SoundFontLoad"));

        p.chordText = Compose.Text("ChordText", p.canvas, "", 0, 380, 400, 100);
        return p;
    }

    /// <summary>Registers a director's handlers for the system events (return and screenshot).</summary>
    private static void ListenSystem(GameObject director, System.Action onReturnTo, System.Action onScreenshoted)
    {
        director.Listen(Compose.Event("ReturnTo"), onReturnTo);
        director.Listen(Compose.Event("Screenshot"), onScreenshoted);
    }

    /// <summary>Off and on sprites for a toggle button, named after it.</summary>
    private static Sprite[] SpritePair(string name) => new[] { Compose.Blank(name + "Off"), Compose.Blank(name + "On") };

    /// <summary>
    /// The item buttons (melody, navi lamp, sustain, click-only, MIDI mixer, keyboard, panic), each
    /// wired to Items.OnButtonClicked; events NaviLampEnable and ClickOnlyPlayable. The navi lamp
    /// button shows only in a scene with lamps (withNaviLamp); Items still sets its image elsewhere.
    /// </summary>
    private static Items ComposeItems(PlayParts p, KeyboardPlay.Keyboard keyboard = null, GameObject midiMixerMainPanel = null, bool withNaviLamp = false)
    {
        var panel = Compose.UI("Items", p.canvas, -860, 0, 120, 900);
        panel.AddComponent<CanvasGroup>();
        var items = panel.AddComponent<Items>();
        string[] names = { "MelodyButton", "NaviLampButton", "SustainButton", "ClickOnlyButton", "MidiMixerButton", "KeyboardButton", "PanicButton" };
        for (int i = 0; i < names.Length; i++)
        {
            if (names[i] == "MidiMixerButton" && midiMixerMainPanel == null) continue;
            if (names[i] == "KeyboardButton" && keyboard == null) continue;
            var b = Compose.Button(names[i], panel.transform, items.OnButtonClicked, 0, 390 - i * 120, 100, 100);
            if (names[i] == "NaviLampButton") b.gameObject.SetActive(withNaviLamp);
            if (names[i] != "PanicButton")
                items.Set(char.ToLower(names[i][0]) + names[i].Substring(1), b).Set(char.ToLower(names[i][0]) + names[i].Substring(1) + "Images", SpritePair(names[i]));
        }
        items.Set("midiMixerMainPanel", midiMixerMainPanel)
            .Set("keyboard", keyboard)
            .Set("midiFileManager", p.midiFileManager)
            .Set("midiStreamManager", p.midiStreamManager)
            .Set("naviLampEnable", Compose.Event<GameEventWithBool>("NaviLampEnable"))
            .Set("clickOnlyPlayable", Compose.Event<GameEventWithBool>("ClickOnlyPlayable"));
        return items;
    }

    /// <summary>
    /// The transpose panel: key-mode and octave-shift key panels (KeyUpButton, KeyDownButton with
    /// their value texts), the BPM panel (BPMUpButton, BPMDownButton, BPMValueText); events
    /// KeyChange and TempoChange.
    /// </summary>
    private static Transpose ComposeTranspose(PlayParts p)
    {
        var panel = Compose.UI("Transpose", p.canvas, 760, 300, 360, 400);
        panel.AddComponent<CanvasGroup>();
        var transpose = panel.AddComponent<Transpose>();
        var keyPanel = Compose.UI("KeyPanel", panel.transform, 0, 100, 360, 160);
        var keys = new GameObject[2];
        var texts = new TextMeshProUGUI[2];
        string[] modes = { "KeyModePanel", "OctaveShiftPanel" };
        for (int i = 0; i < 2; i++)
        {
            keys[i] = Compose.UI(modes[i], keyPanel.transform, 0, 0, 360, 160);
            Compose.Button("KeyUpButton", keys[i].transform, transpose.OnButtonClicked, 120, 0, 100, 100);
            Compose.Button("KeyDownButton", keys[i].transform, transpose.OnButtonClicked, -120, 0, 100, 100);
            texts[i] = Compose.Text(i == 0 ? "KeyValueText" : "OctaveValueText", keys[i].transform, i == 0 ? "" : "±0", 0, 0, 120, 100);
        }
        var bpmPanel = Compose.UI("BPMPanel", panel.transform, 0, -100, 360, 160);
        Compose.Button("BPMUpButton", bpmPanel.transform, transpose.OnButtonClicked, 120, 0, 100, 100);
        Compose.Button("BPMDownButton", bpmPanel.transform, transpose.OnButtonClicked, -120, 0, 100, 100);
        var bpmText = Compose.Text("BPMValueText", bpmPanel.transform, "", 0, 0, 120, 100);
        transpose.Set("keys", keys).Set("keyValueTexts", texts).Set("bpmValueText", bpmText)
            .Set("keyPanel", keyPanel).Set("bpmPanel", bpmPanel)
            .Set("midiFileManager", p.midiFileManager)
            .Set("keyChange", Compose.Event<GameEventWithInt>("KeyChange"))
            .Set("tempoChange", Compose.Event<GameEventWithFloat>("TempoChange"));
        return transpose;
    }

    /// <summary>The song's title, copyright and remaining time (TitleText, CopyrightText, PlayTimeText).</summary>
    private static MusicInfoPanel ComposeMusicInfoPanel(PlayParts p)
    {
        var panel = Compose.UI("MusicInfoPanel", p.canvas, 0, 480, 1000, 120);
        return panel.AddComponent<MusicInfoPanel>()
            .Set("titleText", Compose.Text("TitleText", panel.transform, "", -250, 20, 500, 60))
            .Set("copyrightText", Compose.Text("CopyrightText", panel.transform, "", -250, -30, 500, 60))
            .Set("playTimeText", Compose.Text("PlayTimeText", panel.transform, "", 300, 0, 400, 60));
    }

    /// <summary>The Play, Pause and Stop buttons (GuitarPlay.Controller); event PlayStatusChange.</summary>
    private static Controller ComposeController(PlayParts p, bool withPause = true)
    {
        var panel = Compose.UI("Controller", p.canvas, 0, -480, 600, 120);
        panel.AddComponent<CanvasGroup>();
        var controller = panel.AddComponent<Controller>()
            .Set("midiFileManager", p.midiFileManager)
            .Set("soundFontManager", p.soundFontManager)
            .Set("playStatusChange", Compose.Event<GameEventWithInt>("PlayStatusChange"));
        Compose.Button("PlayButton", panel.transform, controller.OnButtonClicked, -200, 0, 120, 100);
        if (withPause) Compose.Button("PauseButton", panel.transform, controller.OnButtonClicked, 0, 0, 120, 100);
        Compose.Button("StopButton", panel.transform, controller.OnButtonClicked, 200, 0, 120, 100);
        return controller;
    }

    /// <summary>
    /// The sixteen sound buttons, named by their patch; the first is chosen when the sound font
    /// loads (PatchButtons.OnSoundFontLoaded is registered on SoundFontLoad).
    /// </summary>
    private static PatchButtons ComposePatchButtons(PlayParts p)
    {
        string[] patches = { "Stereo Grand", "FM Electric Piano", "Marimba", "Rock Organ", "Harmonica", "Nylon Guitar", "Distortion Guitar", "Violin",
            "Cello", "Orchestral Harp", "Concert Choir", "Trumpet", "French Horns", "Alto Sax", "Flute", "Square Lead" };
        var panel = Compose.UI("PatchButtons", p.canvas, 760, -250, 360, 500);
        var patchButtons = panel.AddComponent<PatchButtons>().Set("midiStreamManager", p.midiStreamManager);
        var buttons = patches.Select((name, i) => Compose.Button(name, panel.transform, patchButtons.OnButtonClicked, (i % 2) * 180 - 90, 210 - (i / 2) * 60, 170, 50, name)).ToArray();
        patchButtons.Set("firstPatchButton", buttons[0]);
        panel.Listen(Compose.Event("SoundFontLoad"), patchButtons.OnSoundFontLoaded);
        return patchButtons;
    }

    /// <summary>A panel hidden at start that shows and hides itself with a fade (Panels.Panel).</summary>
    private static GameObject HiddenPanel(string name, Transform parent, float x, float y, float w, float h)
    {
        var g = Compose.Image(name, parent, x, y, w, h).gameObject;
        g.AddComponent<CanvasGroup>();
        g.AddComponent<Panel>();
        g.SetActive(false);
        return g;
    }

    /// <summary>
    /// The play list over the scene: its cover and list panels ("PlayListCover", "PlayList"), the
    /// list (PlayListRecyclerView, items PlayListItem0 .. copies of an inactive template with
    /// TitleText and SelectedMark), CloseButton and LoadButton; event PlayListLoad.
    /// </summary>
    private static PlayListPanel ComposePlayList(Transform canvas)
    {
        var root = Compose.UI("PlayListPanel", canvas, 0, 0, Screen.width, Screen.height);
        root.AddComponent<CanvasGroup>();
        var cover = HiddenPanel("PlayListCover", root.transform, 0, 0, Screen.width, Screen.height);
        var list = HiddenPanel("PlayList", root.transform, 0, 0, 1200, 860);
        var content = Compose.UI("Content", list.transform, 0, 0, 1100, 600);
        var item = Compose.Button("PlayListItemTemplate", content.transform, 0, 240, 1000, 100);
        Compose.Text("TitleText", item.transform, "", 0, 0, 900, 80);
        Compose.Image("SelectedMark", item.transform, -470, 0, 40, 40);
        Compose.DwellSlider(item);
        item.gameObject.SetActive(false);
        var recycler = content.AddComponent<PlayListRecyclerView>();
        var playListPanel = root.AddComponent<PlayListPanel>();
        Compose.Button("CloseButton", list.transform, playListPanel.OnButtonClicked, -300, -370, 240, 80, "Close");
        var loadButton = Compose.Button("LoadButton", list.transform, playListPanel.OnButtonClicked, 300, -370, 240, 80, "Load");
        recycler.Set("playListPanel", playListPanel).Set("itemTemplate", item).Set("content", (RectTransform)content.transform);
        return playListPanel.Set("playListRecyclerView", recycler)
            .Set("playListPanel", list.GetComponent<Panel>())
            .Set("coverPanel", cover.GetComponent<Panel>())
            .Set("playListLoad", Compose.Event<GameEventWithInt>("PlayListLoad"))
            .Set("loadButton", loadButton);
    }
}

