using FM;
using MidiPlayerTK;
using MultiTheremin;
using Panels;
using ScriptableEvent;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The multi-theremin: MultiThereminDirector with the shared play parts, the boundary panel the
    /// pointer plays in (ThereminController on its own MidiStreamPlayer, ThereminOctaveLines with
    /// line and label templates), two mode panels swapped by ModeButton — the theremin panel
    /// (ExpandUp/Down, LiftUp/Down, Power and Rotation buttons) and the music play panel (song
    /// title, copyright, remaining bars, PlayListButton and the controller) — the play list,
    /// items and transpose in key mode.
    /// </summary>
    public static void MultiThereminScene()
    {
        var p = PlayBase();
        var director = new GameObject("MultiThereminDirector").AddComponent<MultiThereminDirector>();
        var musicDBManager = new GameObject("MusicDBManager").AddComponent<MusicDBManager>();
        var canvas = p.canvas.GetComponent<Canvas>();

        // The boundary panel: the x axis is the volume and the y axis the pitch (swapped by the
        // rotation button); the octave lines of the key's root are laid on it.
        var boundary = Compose.Image("BoundaryPanel", p.canvas, -100, -20, 1270, 720);
        var lineTemplates = new GameObject("OctaveLineTemplates");
        lineTemplates.transform.SetParent(p.canvas, false);
        lineTemplates.SetActive(false);
        var lineTemplate = Compose.Image("OctaveLine", lineTemplates.transform);
        lineTemplate.raycastTarget = false;
        var labelTemplate = Compose.Text("OctaveLabel", lineTemplates.transform);
        labelTemplate.raycastTarget = false;
        var octaveLines = new GameObject("ThereminOctaveLines").AddComponent<ThereminOctaveLines>();
        octaveLines.boundaryPanel = boundary.rectTransform;
        octaveLines.linePrefab = lineTemplate;
        octaveLines.labelPrefab = labelTemplate;

        var thereminObject = new GameObject("ThereminController");
        var stream = new GameObject("ThereminStreamPlayer").AddComponent<MidiStreamPlayer>();
        stream.transform.SetParent(thereminObject.transform, false);
        var theremin = thereminObject.AddComponent<ThereminController>();
        theremin.stream = stream;
        theremin.boundaryPanel = boundary.rectTransform;
        theremin.boundaryCanvas = canvas;
        theremin.octaveLines = octaveLines;

        // Mode 0: the theremin panel.
        var thereminPanelObject = Compose.UI("ThereminPanel", p.canvas, 760, -250, 360, 500);
        thereminPanelObject.AddComponent<CanvasGroup>();
        var thereminPanel = thereminPanelObject.AddComponent<ThereminPanel>();
        string[] thereminButtons = { "ExpandUpButton", "ExpandDownButton", "LiftUpButton", "LiftDownButton", "PowerButton", "RotationButton" };
        var tb = new Button[thereminButtons.Length];
        for (int i = 0; i < thereminButtons.Length; i++)
            tb[i] = Compose.Button(thereminButtons[i], thereminPanelObject.transform, thereminPanel.OnButtonClicked, (i % 2) * 180 - 90, 160 - (i / 2) * 160, 150, 140);
        // The icons show the off state (no fifth, pitch up the height) until first clicked.
        var powerIcons = SpritePair("PowerButton");
        var rotationIcons = SpritePair("RotationButton");
        tb[4].GetComponent<Image>().sprite = powerIcons[0];
        tb[5].GetComponent<Image>().sprite = rotationIcons[0];
        thereminPanel.Set("thereminController", theremin)
            .Set("powerButton", tb[4]).Set("powerIcons", powerIcons)
            .Set("rotationButton", tb[5]).Set("rotationIcons", rotationIcons);

        // Mode 1: the music play panel, screen-sized so its parts keep the canvas's coordinates.
        var musicPanelObject = Compose.UI("MusicPlayPanel", p.canvas, 0, 0, 1920, 1080);
        musicPanelObject.AddComponent<CanvasGroup>();
        var musicPlayPanel = musicPanelObject.AddComponent<MusicPlayPanel>();
        Compose.Button("PlayListButton", musicPanelObject.transform, musicPlayPanel.OnButtonClicked, -600, 470, 200, 80);
        var controller = ComposeController(p);
        controller.transform.SetParent(musicPanelObject.transform, false);

        var modeButton = Compose.Button("ModeButton", p.canvas, director.OnButtonClicked, 760, 40, 200, 80);

        var items = ComposeItems(p);
        var transpose = ComposeTranspose(p);
        var playList = ComposePlayList(p.canvas);

        musicPlayPanel.Set("titleText", Compose.Text("TitleText", musicPanelObject.transform, "", -100, 490, 600, 60))
            .Set("copyrightText", Compose.Text("CopyrightText", musicPanelObject.transform, "", -100, 440, 600, 50))
            .Set("playTimeText", Compose.Text("PlayTimeText", musicPanelObject.transform, "", 450, 470, 400, 60))
            .Set("playListPanel", playList);

        director.Set("soundFontManager", p.soundFontManager)
            .Set("midiFileManager", p.midiFileManager)
            .Set("musicDBManager", musicDBManager)
            .Set("items", items)
            .Set("transpose", transpose)
            .Set("controller", controller)
            .Set("musicPlayPanel", musicPlayPanel)
            .Set("chordText", p.chordText)
            .Set("modePanels", new[] { thereminPanelObject, musicPanelObject })
            .Set("modeButton", modeButton)
            .Set("modeButtonIcons", new[] { Compose.Blank("ThereminModeIcon"), Compose.Blank("MusicModeIcon") })
            .Set("thereminController", theremin)
            .Set("sceneLoader", p.sceneLoader);

        var d = director.gameObject;
        d.Listen(Compose.Event("SoundFontLoad"), director.OnSoundFontLoaded);
        thereminObject.Listen(Compose.Event("SoundFontLoad"), theremin.OnSoundFontLoaded);
        d.Listen(Compose.Event<GameEventWithInt>("KeyChange"), director.OnKeyChanged);
        d.Listen(Compose.Event<GameEventWithBool>("ClickOnlyPlayable"), director.OnClickOnlyPlayabled);
        d.Listen(Compose.Event<GameEventWithInt>("PlayListLoad"), director.OnPlayListLoaded);
        d.Listen(Compose.Event<GameEventWithInt>("PlayStatusChange"), director.OnPlayStatusChanged);
        d.Listen(Compose.Event<GameEventWithString>("FileChordChange"), director.OnChordChanged);
        ListenSystem(d, director.OnReturnTo, director.OnScreenshoted);
    }
}
