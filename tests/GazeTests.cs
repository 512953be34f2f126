/*
 * These tests drive the program from the title with GameTest's typed commands ("gaze", "mouse",
 * "key", "click", "toggle", "frames"). They find objects by the end of their hierarchy path,
 * whether active or not, and read back sprite names, outline flags, transform positions, the mouse
 * position and heatmap texels. Several tests call Start a second time within the same test, so the
 * second run shows which options the first run kept.
 */
using System.Linq;
using TMPro;
using TobiiGazePointer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Internal;
using UnityEngine.UI;
using Xunit;

/// <summary>The gaze pointer in the system root: tracking, options, head pose, warning, heatmap, particles.</summary>
public class GazeTests : GameTest
{
    /// <summary>An object (active or not) by its path's end, e.g. "GazePointerUI/SwitchButton".</summary>
    private static GameObject Obj(string path)
        => Engine.AllGameObjects().First(g => Engine.PathOf(g).EndsWith("/" + path));

    /// <summary>
    /// The gaze pointer moves the Input System mouse, so the pointer's place is read from the mouse
    /// position.
    /// </summary>
    private static Vector2 PointerAt => Mouse.current.position.ReadValue();

    private static string SwitchIcon => Obj("GazePointerUI/SwitchButton").GetComponent<Image>().sprite.name;

    /// <summary>
    /// One flag for each of smoothing buttons 0 to 4, true where its Outline is enabled; in every
    /// assert here, only the chosen factor's button is outlined.
    /// </summary>
    private static bool[] Highlights => Enumerable.Range(0, 5)
        .Select(i => Obj("SmoothingButton" + i).GetComponent<Outline>().enabled).ToArray();

    /// <summary>
    /// Alpha of one texel of the heatmap texture; 0 means no heat there.
    /// </summary>
    private static float HeatAlpha(int x, int y)
        => ((Texture2D)Obj("GazeCanvas/HeatmapImage").GetComponent<RawImage>().texture).GetPixel(x, y).a;

    [Fact]
    public void GazeMovesThePointerSmoothedByTheChosenFactorWhileTrackingIsOn()
    {
        Start();
        Do("gaze 300 300");
        // Tracking starts off, so the gaze sample leaves the pointer at screen centre.
        Assert.Equal(new Vector2(960, 540), PointerAt);
        Assert.Equal("GazeOffIcon", SwitchIcon);

        Do("key shift T", "gaze 100 100");
        Assert.Equal("GazeOnIcon", SwitchIcon);
        // The first sample is taken as it is; then the default factor 0.79 keeps 79% of the last point.
        Assert.Equal(new Vector2(100, 100), PointerAt);
        Do("gaze 200 100");
        // 0.79 × 100 + 0.21 × 200 = 79 + 42 = 121.
        Assert.Equal(121f, PointerAt.x, 3);

        // After SmoothingButton0 is picked, the pointer lands exactly on the new sample.
        Do("click OptionButton", "click SmoothingButton0", "gaze 500 400");
        Assert.Equal(new Vector2(500, 400), PointerAt);

        Do("click GazePointerUI/SwitchButton", "gaze 800 800", "frames 5");
        Assert.Equal("GazeOffIcon", SwitchIcon);
        // With tracking switched off, gaze no longer moves the pointer. The switch sound is logged
        // twice, once for shift T and once for the button.
        Assert.Equal(new Vector2(500, 400), PointerAt);
        Assert.Equal(2, LogCount("Audio play GazeSwitch"));
    }

    [Fact]
    public void OptionButtonShowsPanelHeadModelAndTextsAndASmoothingChoiceIsSaved()
    {
        Start();
        Do("gaze 640 360", "frames 1");
        Assert.False(Obj("GazeOptionPanel").activeSelf);
        Assert.False(Obj("HeadPoseModel").activeSelf);
        Assert.DoesNotContain("XCoordText", Do("show"));

        Do("click OptionButton", "frames 20");
        var shown = Do("show");
        Assert.True(Obj("GazeOptionPanel").activeSelf);
        Assert.True(Obj("HeadPoseModel").activeSelf);
        Assert.Contains("XCoordText: x: 640", shown);
        Assert.Contains("YCoordText: y: 360", shown);
        Assert.Equal("GazeOptionOpenIcon", Obj("OptionButton").GetComponent<Image>().sprite.name);
        // With no saved choice, button 2 is the one outlined.
        Assert.Equal(new[] { false, false, true, false, false }, Highlights);

        Do("click SmoothingButton4");
        Assert.Equal(new[] { false, false, false, false, true }, Highlights);

        Do("click OptionButton", "frames 20");
        Assert.False(Obj("GazeOptionPanel").activeSelf);
        Assert.False(Obj("HeadPoseModel").activeSelf);
        Assert.DoesNotContain("XCoordText", Do("show"));

        // The next run starts with factor 0.95.
        Start();
        Do("frames 1");
        Assert.Equal(new[] { false, false, false, false, true }, Highlights);
        Do("key shift T", "gaze 0 0", "gaze 100 0");
        // With factor 0.95, the pointer moves from 0 toward 100 by 0.05 × 100 = 5.
        Assert.Equal(5f, PointerAt.x, 3);
    }

    [Fact]
    public void HeadModelTurnsAsTheHeadTurns()
    {
        Start();
        var head = Obj("HeadRotation").transform;
        // The gaze sits at the middle of the right edge, and sixty frames let the head model
        // settle.
        Do("frames 1", "click OptionButton", "gaze 1920 540", "frames 60");
        // The stand-in's head turns 30° right toward the right edge; the model mirrors it and adds a 24° pitch.
        Assert.Equal(-30f, Mathf.DeltaAngle(0f, head.localEulerAngles.y), 1);
        Assert.Equal(24f, Mathf.DeltaAngle(0f, head.localEulerAngles.x), 1);

        Do("gaze 0 540", "frames 60");
        // Gazing at the left edge turns the head the other way, to +30°.
        Assert.Equal(30f, Mathf.DeltaAngle(0f, head.localEulerAngles.y), 1);
    }

    [Fact]
    public void NoGazeWarningShowsWithoutGazeHidesWithItAndItsToggleIsSaved()
    {
        Start();
        Do("frames 1");
        var indicator = Obj("NoGazeIndicator");
        Assert.True(indicator.activeInHierarchy);
        Do("gaze 500 500");
        Assert.False(indicator.activeInHierarchy);
        // With no gaze samples, the warning shows again.
        Do("gaze off");
        Assert.True(indicator.activeInHierarchy);

        Do("click OptionButton", "toggle WarningToggle off");
        // Turning the toggle off hides the warning even while there is no gaze.
        Assert.False(indicator.activeInHierarchy);

        Start();
        Do("frames 2");
        Assert.False(Obj("WarningToggle").GetComponent<Toggle>().isOn);
        Assert.False(Obj("NoGazeIndicator").activeInHierarchy);
    }

    [Fact]
    public void HeatmapHeatsTheTextureUnderThePointerAndFadesAndItsToggleIsSaved()
    {
        Start();
        Do("frames 1", "click OptionButton", "toggle HeatmapToggle on");
        // A full-screen 256×256 heatmap: screen (480, 270) is texel (64, 64).
        Do("mouse 480 270", "frames 10");
        Assert.True(Obj("GazeCanvas/HeatmapImage").activeSelf);
        var heated = HeatAlpha(64, 64);
        Assert.True(heated > 0.5f, $"alpha {heated}");
        // Texel (192, 192) is screen (1440, 810), which has not been heated yet.
        Assert.Equal(0f, HeatAlpha(192, 192));

        Do("mouse 1440 810", "frames 60");
        // After sixty frames at the other spot, the first spot has faded while the second has
        // heated.
        Assert.True(HeatAlpha(64, 64) < heated);
        Assert.True(HeatAlpha(192, 192) > 0.5f);

        Start();
        Do("frames 1");
        Assert.True(Obj("HeatmapToggle").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void HeatDrawnAfterTheLastHeatFadedShowsAgain()
    {
        Start();
        // The pointer is moved off screen so nothing is heated, and 700 frames let the whole map
        // fade, which is logged once.
        Do("frames 1", "click OptionButton", "toggle HeatmapToggle on", "mouse 480 270", "mouse -100 -100", "frames 700");
        Assert.Equal(1, LogCount("Heatmap completely faded out!"));
        Assert.False(Obj("GazeCanvas/HeatmapImage").activeSelf);

        // Heating again after the full fade turns the image back on.
        Do("mouse 480 270", "frames 1");
        Assert.True(Obj("GazeCanvas/HeatmapImage").activeSelf);
        Assert.True(HeatAlpha(64, 64) > 0f);
    }

    [Fact]
    public void ParticlesFollowThePointerAndTheirToggleIsSaved()
    {
        Start();
        var particles = Obj("TobiiGazePointer/ParticleSystem");
        Assert.False(particles.activeSelf);

        Do("frames 1", "click OptionButton", "toggle ParticleToggle on", "mouse 300 200");
        Assert.True(particles.activeSelf);
        Assert.True(Obj("GazeCanvas/ParticleImage").activeSelf);
        Assert.IsType<RenderTexture>(Obj("GazeCanvas/ParticleImage").GetComponent<RawImage>().texture);
        // The particle system's position is compared with screen pixels directly.
        Assert.Equal(new Vector2(300, 200), (Vector2)particles.transform.position);
        // With tracking on, sixty frames let the particles reach the gaze point; positions are
        // checked to whole pixels.
        Do("key shift T", "gaze 1500 900", "frames 60");
        Assert.Equal(1500f, particles.transform.position.x, 0);
        Assert.Equal(900f, particles.transform.position.y, 0);

        Start();
        Do("frames 1", "mouse 700 600");
        Assert.True(Obj("ParticleToggle").GetComponent<Toggle>().isOn);
        // In the second run the toggle is still on and the particles follow the mouse at once.
        Assert.Equal(new Vector2(700, 600), (Vector2)Obj("TobiiGazePointer/ParticleSystem").transform.position);
    }
}
