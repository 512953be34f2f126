using AudioManager;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>The app's scenes and the module demos: the system buttons shown in each.</summary>
    private static readonly string[] AllScenes =
    {
        "TitleScene", "MusicSelectScene", "KeyboardPlayScene", "GuitarPlayScene", "RhythmPlayScene",
        "CodeSequencerScene", "MultiThereminScene", "RhythmMachineScene",
        "AudioManagerDemo", "HelpSystemDemo", "ReturnSystemDemo",
    };

    /// <summary>A clip for a module's own sound, placeholder art named after its path.</summary>
    private static AudioClip Clip(string path) => Resources.Load<AudioClip>(path);

    /// <summary>A module's own click source, routed to the SE group as the prefabs route it.</summary>
    private static AudioSource SESource(GameObject g)
    {
        var source = g.GetComponent<AudioSource>() ?? g.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.outputAudioMixerGroup = Compose.Mixer.FindMatchingGroups("SE")[0];
        return source;
    }

    /// <summary>
    /// The module's dialog canvas: its own sorting order (raised while the dialog is open), a
    /// cover over the screen and a main panel directly under the canvas (its scaler gives the
    /// reference width), both with canvas groups for their fades.
    /// </summary>
    private static (GameObject canvas, GameObject cover, GameObject main) Dialog(Transform module, string canvasName, int sortingOrder, float w, float h)
    {
        var canvas = Compose.Canvas(canvasName, sortingOrder, module);
        var cover = Compose.Image("CoverPanel", canvas.transform, 0, 0, Screen.width, Screen.height);
        cover.color = new Color(0, 0, 0, 0.6f);
        cover.gameObject.AddComponent<CanvasGroup>();
        var main = Compose.Image("MainPanel", canvas.transform, 0, 0, w, h);
        main.gameObject.AddComponent<CanvasGroup>();
        return (canvas, cover.gameObject, main.gameObject);
    }

    /// <summary>
    /// Sound settings: the dialog (VolumeController) with a BGM and an SE volume setting, their VU
    /// meters and the master level; and the combined mute switch (AudioSwitch).
    /// </summary>
    static partial void ComposeSoundSettings(Transform root, Transform canvas)
    {
        var mixer = Compose.Mixer;

        // The combined mute switch: found by name "AudioSwitch" by the volume settings.
        var switchObject = new GameObject("AudioSwitch");
        switchObject.transform.SetParent(root, false);
        var audioSwitch = switchObject.AddComponent<AudioSwitch>();
        var switchCanvas = Compose.Canvas("SwitchCanvas", 120, switchObject.transform);
        var switchButton = Compose.Button("SwitchButton", switchCanvas.transform, audioSwitch.OnButtonClicked, 410, 500, 100, 60);

        // The dialog.
        var module = new GameObject("Sound");
        module.transform.SetParent(root, false);
        SESource(module);
        var controller = module.AddComponent<VolumeController>();
        var (dialogCanvas, cover, main) = Dialog(module.transform, "SoundCanvas", 110, 800, 700);
        Compose.Text("SoundTitle", main.transform, "Sound", 0, 300, 600, 60);
        Compose.Button("CloseButton", main.transform, controller.OnButtonClicked, 0, -300, 160, 60, "Close");
        var startButton = Compose.Button("StartButton", dialogCanvas.transform, controller.OnButtonClicked, 530, 500, 100, 60, "Sound");

        var speakerImages = new[] { Compose.Blank("SpeakerLow"), Compose.Blank("SpeakerMiddle"), Compose.Blank("SpeakerHigh"), Compose.Blank("SpeakerMute") };
        var settings = new[]
        {
            VolumeSettingOf("BGM", main, mixer, speakerImages, 180),
            VolumeSettingOf("SE", main, mixer, speakerImages, 30),
        };

        // Level meters: one for each group, and the master level of the listener.
        VUMeterOf("BGM", main, mixer, -100);
        VUMeterOf("SE", main, mixer, -160);
        var master = Compose.UI("MasterLevel", main.transform, 0, -230, 600, 40).AddComponent<MasterLevel>();
        master.materialL = new Material(Shader.Find("UI/Level")) { name = "MasterLevelL" };
        master.materialR = new Material(Shader.Find("UI/Level")) { name = "MasterLevelR" };
        Compose.Image("MasterLevelL", master.transform, -150, 0, 280, 30).material = master.materialL;
        Compose.Image("MasterLevelR", master.transform, 150, 0, 280, 30).material = master.materialR;

        controller.Set("audioMixer", mixer)
            .Set("coverPanel", cover)
            .Set("mainPanel", main)
            .Set("audioClips", new[] { Clip(SEPath.CANCEL4), Clip(SEPath.PUSH_DESITION_BUTTON29) })
            .Set("startButton", startButton.gameObject);
        controller.startButtonShowScenes = AllScenes;

        audioSwitch.Set("switchButton", switchButton)
            .Set("switchImages", new[] { Compose.Blank("AudioOn"), Compose.Blank("BGMOff"), Compose.Blank("SEOff"), Compose.Blank("AudioOff") })
            .Set("audioMixer", mixer)
            .Set("volumeSettings", settings)
            .Set("switchButtonHideScenes", new string[0]);
        audioSwitch.key = UnityEngine.InputSystem.Key.M;
    }

    /// <summary>
    /// One channel's row: its slider (0..1), the value ×100, the speaker (mute) button and the
    /// step buttons, named as VolumeSetting dispatches on them.
    /// </summary>
    private static VolumeSetting VolumeSettingOf(string type, GameObject main, UnityEngine.Audio.AudioMixer mixer, Sprite[] speakerImages, float y)
    {
        var row = Compose.UI(type + "Volume", main.transform, 0, y, 760, 120);
        SESource(row);
        var setting = row.AddComponent<VolumeSetting>();
        Compose.Text(type + "Label", row.transform, type, -320, 0, 100, 60);
        var speaker = Compose.Button("SpeakerButton", row.transform, setting.OnButtonClicked, -220, 0, 60, 60);
        Compose.Button("VolumeDownButton", row.transform, setting.OnButtonClicked, -140, 0, 60, 60, "-");
        var slider = Compose.Slider(type + "Slider", row.transform, 0, 1, 0, 60, 0, 300, 40);
        Compose.Button("VolumeUpButton", row.transform, setting.OnButtonClicked, 260, 0, 60, 60, "+");
        var text = Compose.Text(type + "VolumeText", row.transform, "", 340, 0, 80, 60);

        setting.Set("mainPanel", main)
            .Set("volumeSlider", slider)
            .Set("volumeText", text)
            .Set("audioMixer", mixer)
            .Set("speakerButton", speaker.gameObject)
            .Set("speakerImages", speakerImages)
            .Set("audioClips", new[] { Clip(SEPath.CUTTER_CLICK), Clip(SEPath.PUSH_DESITION_BUTTON29) });
        setting.typeOfMixer = type;
        return setting;
    }

    /// <summary>A group's meter: left and right bars filled by the level.</summary>
    private static VUMeter VUMeterOf(string type, GameObject main, UnityEngine.Audio.AudioMixer mixer, float y)
    {
        var meter = Compose.UI(type + "Meter", main.transform, 0, y, 600, 50).AddComponent<VUMeter>();
        var left = Compose.Image(type + "MeterL", meter.transform, 0, 12, 600, 20);
        var right = Compose.Image(type + "MeterR", meter.transform, 0, -12, 600, 20);
        left.type = right.type = Image.Type.Filled;
        left.fillMethod = right.fillMethod = Image.FillMethod.Horizontal;
        meter.Set("vuMeterImageL", left).Set("vuMeterImageR", right).Set("audioMixer", mixer);
        meter.decibelMax = 0f;
        meter.decibelMin = -80f;
        meter.typeOfMixer = type;
        return meter;
    }

    /// <summary>The sound settings' demo: the system root, and the demo director starting the BGM.</summary>
    public static void AudioManagerDemo()
    {
        SystemRoot();
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        new GameObject("DemoDirector").AddComponent<AudioManager.DemoDirector>();
    }
}
