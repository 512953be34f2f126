/*
 * Checks the pointer-only input aids and several small utilities through the GameTest harness.
 * Each test either starts a demo or scene, or builds objects by hand. It then drives them with
 * text commands (frames, enter, exit, click, type, drag, mouse, slide) and reads back component
 * state, the log, the active scene or saved settings. Time is counted in frames. The dwell checks
 * fit a dwell of roughly 90 frames: a slider fires somewhere between 60 and 95 frames of resting.
 * UtilityTests resets the engine before each test, so objects built in one test never reach
 * another.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.UI;
using Xunit;

/// <summary>The dwell sliders, driven in their demos: resting on the slider clicks its button.</summary>
public class DwellSliderTests : GameTest
{
    [Fact]
    public void BarSlider_ClicksAfterDwellTime_AndLeavingEarlierResets()
    {
        Start("BarSliderDemo");
        // The first 60 frames of resting fall short of the dwell. Leaving and re-entering restarts
        // the count, so after the second 60 frames the slider reads near 1 rather than near 2, and
        // nothing has fired.
        Do("frames 1", "enter BarSlider", "frames 60", "exit BarSlider", "enter BarSlider", "frames 60");
        Assert.Equal(0, LogCount("Dwell Button Pushed."));
        Assert.InRange(Find<Slider>("Slider").value, 0.9f, 1.1f);   // counted again from the re-entry

        // With 95 frames since the re-entry the dwell is passed: the button fires once and the
        // slider drops back to 0.
        Do("frames 35");
        Assert.Equal(1, LogCount("Dwell Button Pushed."));
        Assert.Equal(0f, Find<Slider>("Slider").value);

        // Without isLoop the pointer must leave and come back for the next click.
        Do("frames 120");
        // The pointer rests for 120 more frames without leaving, and the count of pushes stays at
        // 1.
        Assert.Equal(1, LogCount("Dwell Button Pushed."));
    }

    [Fact]
    public void CircleSlider_FillsWhileResting_ClicksAtDwellTime()
    {
        Start("CircleSliderDemo");
        var fill = Find<Image>("Fill");
        // The first frame lets the demo run before the pointer enters.
        Do("frames 1", "enter CircleSlider", "frames 45");
        // After 45 frames the fill is about half. That fits a dwell near 90 frames, since 45 / 90
        // = 0.5.
        Assert.InRange(fill.fillAmount, 0.45f, 0.55f);
        Assert.Equal(0, LogCount("Dwell Button Pushed."));

        // This brings the total to 95 frames, past the dwell, so the button fires and the fill
        // resets to 0.
        Do("frames 50");
        Assert.Equal(1, LogCount("Dwell Button Pushed."));
        Assert.Equal(0f, fill.fillAmount);
    }

    [Theory]
    [InlineData("BarSliderDemo", "BarSlider")]
    [InlineData("CircleSliderDemo", "CircleSlider")]
    public void SetDwellSliderActiveFalse_HidesEverySlider_AndNewOnesStayHidden(string demo, string slider)
    {
        Start(demo);
        Do("frames 1");
        // A bare SceneLoader is made here only so that SetDwellSliderActive can be called. The
        // setting has to reach sliders that already exist in the scene.
        var loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        loader.SetDwellSliderActive(false);
        Do("frames 1");
        // Do returns the command's output. Entering a hidden slider fails with a no-active-object
        // message instead of starting a dwell.
        Assert.Contains("no active object named " + slider, Do("enter " + slider));

        // A copy made afterwards (as lists instantiate their buttons) hides its slider on enable.
        var copy = Object.Instantiate(Find<Button>("DwellButton").gameObject, Find<Canvas>("Canvas").transform);
        // activeSelf is false on the copy's own slider, so the hiding is applied when the copy is
        // enabled, not only when the setting is changed.
        Assert.False(copy.transform.Find(slider).gameObject.activeSelf);

        loader.SetDwellSliderActive(true);
        // After turning the sliders back on, 95 frames of resting give exactly one push.
        Do("frames 1", "enter " + slider, "frames 95");
        Assert.Equal(1, LogCount("Dwell Button Pushed."));
    }
}

/// <summary>Dwelling on the scenes' own buttons, from the title, as a pointer-only user presses them.</summary>
public class SceneDwellTests : GameTest
{
    /// <summary>
    /// This is the name of the scene loaded right now, read fresh on every access.
    /// </summary>
    private static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    [Fact]
    public void RestingOnAModeButtonAndThenASongOpensThemAndLeavingEarlyPressesNothing()
    {
        Start();
        // The pointer rests 60 frames, leaves, and 60 more frames pass. The decision sound never
        // plays, so a dwell cut short presses nothing.
        Do("frames 1", "enter KeyboardPlayButton/CircleSlider", "frames 60", "exit KeyboardPlayButton/CircleSlider", "frames 60");
        Assert.Equal(0, LogCount("Audio play SE/PushDesitionButton29"));

        // 95 frames complete the dwell, and the further 125 frames let the change to the song list
        // finish.
        Do("enter KeyboardPlayButton/CircleSlider", "frames 95", "frames 125");
        Assert.Equal("MusicSelectScene", Scene);

        Do("enter MusicItem1/CircleSlider", "frames 95", "frames 130");
        Assert.Equal("KeyboardPlayScene", Scene);
        // MusicItem1 is the second item in the list, and the director's loaded song confirms which
        // one was opened.
        Assert.Equal("02_little_waltz", Object.FindAnyObjectByType<KeyboardPlay.KeyboardPlayDirector>().datas.musicInfo.name);
    }

    [Fact]
    public void WithTheSettingOffTheSlidersAreHiddenInTheTitleAndTheNextScene()
    {
        // The settings file is written before Start, so the dwell setting is already off when the
        // title loads.
        System.IO.File.WriteAllText(System.IO.Path.Combine(UserData, "Settings.es3"), "{\"IsDwellSliderActive\":false}");
        Start();
        // The slider is hidden, so a dwell cannot start and the title stays put after 95 frames.
        Assert.StartsWith("enter: no active object", Do("frames 1", "enter KeyboardPlayButton/CircleSlider"));
        Do("frames 95");
        Assert.Equal("TitleScene", Scene);

        Do("click KeyboardPlayButton", "frames 125");
        // A normal click leads to the next scene, and its sliders are hidden as well, so the
        // setting carries across the scene change.
        Assert.StartsWith("enter: no active object", Do("enter MusicItem1/CircleSlider"));
        Do("frames 95");
        Assert.Equal("MusicSelectScene", Scene);
    }
}

/// <summary>Name entry in its demo: default and taken names, refusals with a message, a free name handed on.</summary>
public class NameEntryTests : GameTest
{
    /// <summary>
    /// Opens the name panel in its demo. The 60 frames let it become visible before a test acts on
    /// it.
    /// </summary>
    private void Open()
    {
        Start("NameManagerDemo");
        Do("frames 1", "click OpenButton", "frames 60");
    }

    private string NameField => Find<TMPro.TMP_InputField>("NameInputField").text;
    /// <summary>
    /// activeInHierarchy also reads false when a parent is inactive, so this reflects what is
    /// actually visible.
    /// </summary>
    private bool PanelShown => Find<NameManager.NameInputPanel>().gameObject.activeInHierarchy;

    [Fact]
    public void TakenOrEmptyName_ShowsMessage_AndStays_FreeNameIsHandedOn_AndCloses()
    {
        Open();
        // The field opens holding the default name.
        Assert.Equal("NewFile", NameField);

        // Song1 is a name that is already taken. The refusal shows a message over the panel
        // instead of handing the name on.
        Do("type NameInputField Song1", "click OKButton", "frames 60");
        Assert.Equal("同じ名前がすでにあります", Find<TMPro.TextMeshProUGUI>("MessageText").text);
        Assert.True(Find<GameObject>("MessageCoverPanel").activeSelf);
        // A second OKButton click dismisses the message, and the name panel stays open for another
        // try.
        Do("click OKButton", "frames 65");
        Assert.False(Find<GameObject>("MessageCoverPanel").activeSelf);
        Assert.True(PanelShown);

        // The typed text is a blank after the field name. It is refused with the empty-name
        // message, so whitespace counts as empty.
        Do("type NameInputField  ", "click OKButton", "frames 60");
        Assert.Equal("名前を入力してください", Find<TMPro.TextMeshProUGUI>("MessageText").text);
        Do("click OKButton", "frames 65");

        // A free name is handed on through the FileName log line, and the panel and its cover both
        // close.
        Do("type NameInputField MySong", "click OKButton", "frames 65");
        Assert.Contains("FileName => MySong", Log);
        Assert.False(PanelShown);
        Assert.False(Find<GameObject>("CoverPanel").activeSelf);
    }

    [Fact]
    public void Cancel_ClosesWithoutName_AndRefusingHandlerKeepsPanelOpen()
    {
        Open();
        Do("click CancelButton", "frames 65");
        Assert.False(PanelShown);
        // Cancel closes the panel without logging any handed-on name.
        Assert.DoesNotContain(Log, l => l.StartsWith("FileName =>"));

        // A submit handler (as the data list's rename gives) replaces the event and may refuse.
        var handed = new List<string>();
        // The arguments are a default name, an empty list of taken names, and a handler that
        // refuses the default name.
        Find<NameManager.NameManager>().Open("Chord_1", new List<string>(), n => { handed.Add(n); return n != "Chord_1"; });
        Do("frames 60", "click OKButton", "frames 65");
        // OK with the untouched default hands Chord_1 to the handler. The handler returns false,
        // so the panel stays open.
        Assert.Equal(new[] { "Chord_1" }, handed);
        Assert.True(PanelShown);
        Do("type NameInputField Chord_2", "click OKButton", "frames 65");
        Assert.Equal(new[] { "Chord_1", "Chord_2" }, handed);
        // Chord_2 is accepted, and the panel closes after the handler returns true.
        Assert.False(PanelShown);
        // With a handler given, the FileName log line is never written for either name.
        Assert.DoesNotContain(Log, l => l.StartsWith("FileName =>"));
    }
}

/// <summary>The 3D cursor under the system root, in the play scenes reached from the title.</summary>
public class Cursor3DTests : GameTest
{
    /// <summary>
    /// The parameters are the mode button, whether a song must be picked after it, the cursor
    /// object the scene shows, and that object's fixed offset from the mouse position.
    /// </summary>
    [Theory]
    [InlineData("KeyboardPlayButton", true, "eighth_note", 0f, -15f)]
    [InlineData("GuitarPlayButton", true, "GuitarPick", 30f, -30f)]
    [InlineData("RhythmPlayButton", true, "DrumSticks", 0f, 150f)]
    [InlineData("CodeSequencerButton", false, "eighth_note", 0f, -15f)]
    [InlineData("MultiThereminButton", false, "hand_v1_FINAL", 0f, 0f)]
    [InlineData("RhythmMachineButton", false, "hand_v1_FINAL", 0f, 0f)]
    public void PlayScene_ShowsItsCursorObject_FollowingMouse_AndLeavingRemovesIt(string mode, bool pickSong, string cursor, float dx, float dy)
    {
        Start();
        Do("frames 1", "click " + mode, "frames 130");
        // Modes whose button leads to the song list need a song picked before the play scene
        // opens.
        if (pickSong) Do("click MusicItem0", "frames 130");
        var image = Find<RawImage>("Cursor3D_Image");
        var obj = Find<GameObject>(cursor);
        Assert.True(image.gameObject.activeSelf);
        Assert.True(obj.activeSelf);
        // The cursor camera renders into the very texture the RawImage shows.
        Assert.Same(Find<Camera>("Cursor3D_Camera").targetTexture, image.texture);

        Do("mouse 300 200");
        // With the guitar row, a mouse at (300, 200) puts the pick at (330, 170). The comparison
        // uses two decimal places.
        Assert.Equal(300f + dx, obj.transform.position.x, 2);
        Assert.Equal(200f + dy, obj.transform.position.y, 2);
        // A second, distant point gives the same offset, so the object follows the pointer rather
        // than staying near the first point.
        Do("mouse 1500 900");
        Assert.Equal(1500f + dx, obj.transform.position.x, 2);
        Assert.Equal(900f + dy, obj.transform.position.y, 2);

        // The return dialog's Yes takes the player out of the play scene, and the cursor object
        // and its image are both turned off.
        Do("click Return/StartButton", "frames 70", "click Return/YesButton", "frames 130");
        Assert.False(obj.activeSelf);
        Assert.False(image.gameObject.activeSelf);
    }

    [Fact]
    public void DrawerDisabledAndEnabledAgain_StillShowsThePlaySceneCursor()
    {
        Start();
        // The drawer is disabled and re-enabled before any play scene is entered, and the cursor
        // still appears there afterwards.
        var drawer = Find<Cursor3D.Cursor3D_Drawer>();
        drawer.enabled = false;
        drawer.enabled = true;
        Do("frames 1", "click KeyboardPlayButton", "frames 130", "click MusicItem0", "frames 130");
        Assert.True(Find<GameObject>("eighth_note").activeSelf);
        Assert.True(Find<RawImage>("Cursor3D_Image").gameObject.activeSelf);
    }
}

/// <summary>The MIDI mixer panel of the keyboard scene.</summary>
public class MidiMixerTests : GameTest
{
    [Fact]
    public void TrackSliderAndButtons_SetMixerParameterInDb_AndSave_MeterReadsSource()
    {
        Start();
        Do("frames 1", "click KeyboardPlayButton", "frames 130", "click MusicItem0", "frames 130", "click MidiMixerButton", "frames 70");
        // This is the audio mixer whose exposed parameters hold each track's level in decibels.
        var mixer = SceneCompositions.MidiMixer;
        Assert.True(mixer.GetFloat("Song", out var db));
        // The level maps to 20 · log10(level). For 0.5 that is about −6.02 dB.
        Assert.Equal(20f * Mathf.Log10(0.5f), db, 3);   // the default level, 0.5

        // The slider value 0.25 gives about −12.04 dB, and the strip text shows 25, the level
        // times 100.
        Do("slide SongVolumeSlider 0.25");
        mixer.GetFloat("Song", out db);
        Assert.Equal(20f * Mathf.Log10(0.25f), db, 3);
        Assert.Equal("25", Find<TMPro.TextMeshProUGUI>("VolumeText", "SongStrip").text);

        // Two down clicks from 0.5 reach 0.3, so each click steps the level by 0.1.
        Do("click KeyboardStrip/VolumeDownButton", "click KeyboardStrip/VolumeDownButton");
        mixer.GetFloat("Keyboard", out db);
        Assert.Equal(20f * Mathf.Log10(0.3f), db, 3);
        // From 0, one up click gives 0.1, and 20 · log10(0.1) = −20 dB.
        Do("slide KeyboardVolumeSlider 0", "click KeyboardStrip/VolumeUpButton");
        mixer.GetFloat("Keyboard", out db);
        Assert.Equal(-20f, db, 3);
        // A level of 0 maps to the −80 dB floor instead of the logarithm of zero.
        Do("slide KeyboardVolumeSlider 0");
        mixer.GetFloat("Keyboard", out db);
        Assert.Equal(-80f, db);

        // Each level is saved to Settings.es3 under the track name followed by _Volume.
        Assert.Equal(0.25f, ES3.Load<float>("Song_Volume", "Settings.es3"));
        Assert.Equal(0f, ES3.Load<float>("Keyboard_Volume", "Settings.es3"));

        // The track's source is silent here, so its meter reads the floor.
        Assert.Equal(0f, Find<Image>("VUMeterL", "SongStrip").fillAmount);
        Assert.Equal(0f, Find<Image>("VUMeterR", "SongStrip").fillAmount);
    }

    /// <summary>
    /// Searches inactive objects too, and matches on the parent's name, so that children with the
    /// same name in different strips stay distinct. First throws if nothing matches.
    /// </summary>
    private static T Find<T>(string name, string strip) where T : Component
        => Engine.FindAll<T>(true).First(c => c.name == name && c.transform.parent.name == strip);
}

/// <summary>Utilities on input made here: each object built as its scene places it.</summary>
public class UtilityTests : GameTest
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test here starts from a reset
    /// engine.
    /// </summary>
    public UtilityTests() => Engine.Reset();

    [Fact]
    public void VisualShakeApplier_AddsShakerOffsets_ToBasePose_AndReturnsWhenOff()
    {
        var button = new GameObject("SequenceButton");
        button.transform.localPosition = new Vector3(1, 2, 3);
        var shaker = button.AddComponent<ContinuesNoiseShaker>();
        button.AddComponent<VisualShakeApplier>();
        shaker.ShakeOn();
        Engine.Frames(10);
        Assert.NotEqual(Vector3.zero, shaker.PositionOffsetLocal);
        // The position is the base pose plus the shaker's offset. The rotation equals the offset
        // rotation alone, since the base rotation is identity.
        Assert.Equal(new Vector3(1, 2, 3) + shaker.PositionOffsetLocal, button.transform.localPosition);
        Assert.Equal(Quaternion.Euler(shaker.RotationOffsetEulerLocal), button.transform.localRotation);

        shaker.ShakeOff();
        Engine.Frames(1);
        // One frame after ShakeOff the button is back at its base position.
        Assert.Equal(new Vector3(1, 2, 3), button.transform.localPosition);
    }

    [Fact]
    public void UIDragHandler_MovesPanelWithPointer_KeptInsideCanvas()
    {
        var canvas = Compose.Canvas("Canvas");
        var panel = Compose.Image("Panel", canvas.transform, 0, 0, 400, 300);
        panel.gameObject.AddComponent<UIDragHandler>();
        var rt = (RectTransform)panel.transform;

        Game.Run("drag Panel 1060 490");
        // The numbers fit a 1920 × 1080 canvas measured from its centre. A pointer at (1060, 490)
        // gives (100, −50).
        Assert.Equal(new Vector2(100, -50), rt.anchoredPosition);
        Game.Run("drag Panel 1900 1070");
        // The pointer at (1900, 1070) would go past the edge. The panel is held at (760, 390): 960
        // − 200 and 540 − 150, half the canvas less half of the 400 × 300 panel.
        Assert.Equal(new Vector2(760, 390), rt.anchoredPosition);
    }

    [Fact]
    public void InvertMesh_ReversesWinding_NegatesNormals_AndGivesColliderTheMesh()
    {
        var g = new GameObject("Dome");
        var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, triangles = new[] { 0, 1, 2 }, uv = new[] { Vector2.zero, Vector2.right, Vector2.up } };
        mesh.RecalculateNormals();
        g.AddComponent<MeshFilter>().sharedMesh = mesh;
        g.AddComponent<InvertMesh>();
        Engine.Frames(1);

        var inverted = g.GetComponent<MeshFilter>().mesh;
        // Each triangle has its first two indices swapped, so 0,1,2 becomes 1,0,2 and faces the
        // other way.
        Assert.Equal(new[] { 1, 0, 2 }, inverted.triangles);
        Assert.Equal(mesh.normals.Select(n => -n), inverted.normals);
        Assert.Equal(mesh.uv, inverted.uv);
        // The collider gets the same inverted mesh instance that the filter holds.
        Assert.Same(inverted, g.GetComponent<MeshCollider>().sharedMesh);
    }

    [Fact]
    public void SurroundBoxCollider_FitsBoxAroundEnabledChildRenderers_InLocalSpace()
    {
        var root = new GameObject("Root");
        // The root stays inactive until its children and the component are in place, so the fit
        // runs with every child present.
        root.SetActive(false);
        root.transform.position = new Vector3(5, 0, 0);
        root.transform.localScale = Vector3.one * 2;
        GameObject Child(string name, Vector3 at, Vector3 min, Vector3 max, bool enabled = true)
        {
            var c = new GameObject(name);
            c.transform.SetParent(root.transform, false);
            c.transform.localPosition = at;
            c.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { min, max } };
            c.AddComponent<MeshRenderer>().enabled = enabled;
            return c;
        }
        Child("A", new Vector3(1, 0, 0), -Vector3.one * 0.5f, Vector3.one * 0.5f);
        Child("Hidden", new Vector3(-9, 9, 0), Vector3.zero, Vector3.one, enabled: false);
        Child("C", new Vector3(0, 0, 3), Vector3.zero, Vector3.one);
        root.AddComponent<SurroundBoxCollider>();
        root.SetActive(true);
        Engine.Frames(1);

        var box = root.GetComponent<BoxCollider>();
        // In the root's local space, A spans x 0.5..1.5, y −0.5..0.5, z −0.5..0.5, and C spans x
        // 0..1, y 0..1, z 3..4. The union is centred at (0.75, 0.25, 1.75) with size (1.5, 1.5,
        // 4.5). Hidden is left out because its renderer is disabled.
        Assert.Equal(new Vector3(0.75f, 0.25f, 1.75f), box.center);
        Assert.Equal(new Vector3(1.5f, 1.5f, 4.5f), box.size);
        // Fitting the box leaves the root's position and scale as they were.
        Assert.Equal(new Vector3(5, 0, 0), root.transform.position);
        Assert.Equal(Vector3.one * 2, root.transform.localScale);
    }

    [Fact]
    public void ScaleTexture_SamplesSourceBilinearly()
    {
        var source = new Texture2D(2, 1, TextureFormat.RGBA32, false);
        source.SetPixels(new[] { Color.black, Color.white });
        var scaled = TextureExtensions.ScaleTexture(source, 4, 2);

        Assert.Equal((4, 2), (scaled.width, scaled.height));
        var row = Enumerable.Range(0, 4).Select(x => scaled.GetPixel(x, 1).r).ToArray();
        // The values fit bilinear sampling at u = x / 4 between the two pixel centres: the black
        // centre at 0.25 gives 0, the midpoint 0.5 gives 0.5, and 0.75 gives 1.
        Assert.Equal(new[] { 0f, 0f, 0.5f, 1f }, row, new Tolerance(0.01f));
    }

    [Fact]
    public void FixAspect_FitsRawImageToTextureAspect_WithPointAndStretchAnchors()
    {
        var canvas = Compose.Canvas("Canvas");
        var area = Compose.UI("Area", canvas.transform, 0, 0, 800, 600);
        var image = Compose.UI("Image", area.transform, 0, 0, 100, 100).AddComponent<RawImage>();
        image.texture = new Texture2D(400, 200);

        // A 400 × 200 texture has a 2:1 aspect. In an 800 × 600 area it fits the width, giving 800
        // × 400.
        Assert.Equal(new Vector2(800, 400), image.FixAspect(new Vector2(800, 600)));
        Assert.Equal(new Vector2(800, 400), image.rectTransform.sizeDelta);

        image.rectTransform.anchorMin = Vector2.zero;
        image.rectTransform.anchorMax = Vector2.one;
        image.rectTransform.sizeDelta = Vector2.zero;
        image.FixAspect();   // the area it fills now: the stretched rect, 800 x 400
        // With stretch anchors, sizeDelta is relative to the 800 × 600 parent, so the 800 × 400
        // result appears as (0, −200).
        Assert.Equal(new Vector2(0, -200), image.rectTransform.sizeDelta);
        Assert.Equal(new Vector2(800, 400), image.rectTransform.rect.size);
    }

    /// <summary>
    /// Compares floats within a fixed tolerance. The constant hash leaves the comparison to Equals
    /// alone.
    /// </summary>
    private class Tolerance : IEqualityComparer<float>
    {
        private readonly float _eps;
        public Tolerance(float eps) => _eps = eps;
        public bool Equals(float a, float b) => Mathf.Abs(a - b) <= _eps;
        public int GetHashCode(float f) => 0;
    }
}
