/*
 * Tests the system dialogs through the GameTest harness: the sound settings and their mixer
 * levels, the combined mute switch, the level meters, the help, return, exit and credits panels,
 * screenshots, and the mouse trail line and cursor toggle. Each test starts the game, drives it
 * with Do commands, and reads results from the audio mixer, TextMeshPro texts, sprite names, the
 * log and the time scale. Dialogs need 65 frames to slide in or out, and scene changes need 125
 * frames to pass both halves of the fade. Two tests end the game: one in process through
 * Engine.QuitRequested, and one by running the player as a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AudioManager;
using HelpSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.UI;
using Xunit;

public class SystemDialogTests : GameTest
{
    /// <summary>
    /// Reads an exposed mixer parameter in decibels; a muted channel reads -80, the floor the tests
    /// compare against.
    /// </summary>
    private static float MixerDb(string parameter)
    {
        Compose.Mixer.GetFloat(parameter, out var value);
        return value;
    }

    /// <summary>
    /// Converts a linear level to decibels as the mixer values here expect: Db(0.5) is about -6.02,
    /// Db(0.8) about -1.94 and Db(0.1) exactly -20. Level 0 would give negative infinity, so mutes
    /// are checked against -80 instead.
    /// </summary>
    private static float Db(float level) => 20f * MathF.Log10(level);

    /// <summary>
    /// Takes the module's mainPanel member through the harness's Get, so a test can check whether
    /// the dialog's panel is active.
    /// </summary>
    private static GameObject MainPanel(Component module) => (GameObject)module.Get("mainPanel");

    private static string Text(string name) => Find<TextMeshProUGUI>(name).text;

    /// <summary>
    /// The name of the sprite the Image at that path currently shows, which is how speaker and
    /// switch states are read.
    /// </summary>
    private static string Sprite(string path) => Game.Find(path).GetComponent<Image>().sprite.name;

    /// <summary>
    /// MY_DATA sits next to the data folder, in its parent; screenshots go into subfolders of it.
    /// </summary>
    private string Screenshots => Path.GetFullPath(Path.Combine(Application.dataPath, "..", "MY_DATA"));

    /// <summary>Title → keyboard play's song list, past both halves of the fade.</summary>
    private void ToSongList()
    {
        Start();
        Do("click KeyboardPlayButton", "frames 125");
        Assert.Equal("MusicSelectScene", Engine.ActiveSceneName);
    }

    [Fact]
    public void SoundSettingsSetTheMixerInDecibelsShowTheLevelAndKeepItForTheNextRun()
    {
        Start();
        // One frame lets the scene settle before the click, and 65 frames cover the slide in,
        // after which the panel is centred at half the screen width.
        Do("frames 1", "click Sound/StartButton", "frames 65");
        var main = MainPanel(Find<VolumeController>("Sound"));
        Assert.True(main.activeSelf);
        Assert.Equal(Screen.width * 0.5f, main.transform.position.x, 1);
        // With no saved settings, the levels start at BGM 50 and SE 80 percent.
        Assert.Equal("50", Text("BGMVolumeText"));
        Assert.Equal("80", Text("SEVolumeText"));

        // Level 0.5 gives 20 log10 0.5, about -6.02 dB, shows 50 and picks the middle speaker
        // sprite.
        Do("slide SESlider 0.5");
        Assert.Equal(-6.02f, MixerDb("SEVolume"), 2);
        Assert.Equal("50", Text("SEVolumeText"));
        Assert.Equal("SpeakerMiddle", Sprite("SEVolume/SpeakerButton"));

        // Each up click adds a tenth, so 0.5 becomes 0.7, which shows the high speaker sprite.
        Do("click BGMVolume/VolumeUpButton", "click BGMVolume/VolumeUpButton");
        Assert.Equal("70", Text("BGMVolumeText"));
        Assert.Equal(Db(0.7f), MixerDb("BGMVolume"), 2);
        Assert.Equal("SpeakerHigh", Sprite("BGMVolume/SpeakerButton"));
        Do("click BGMVolume/VolumeDownButton");
        Assert.Equal("60", Text("BGMVolumeText"));

        // The speaker button mutes to the -80 dB floor and shows 0; a second click restores the
        // level held before, 0.5.
        Do("click SEVolume/SpeakerButton");
        Assert.Equal(-80f, MixerDb("SEVolume"));
        Assert.Equal("0", Text("SEVolumeText"));
        Assert.Equal("SpeakerMute", Sprite("SEVolume/SpeakerButton"));
        Do("click SEVolume/SpeakerButton");
        Assert.Equal(-6.02f, MixerDb("SEVolume"), 2);
        Assert.Equal("50", Text("SEVolumeText"));

        Do("click Sound/CloseButton", "frames 65");
        Assert.False(main.activeSelf);

        // A new run reloads the levels as they were when the dialog closed: BGM 0.6 and SE 0.5.
        Start();
        Assert.Equal(Db(0.6f), MixerDb("BGMVolume"), 2);
        Assert.Equal(-6.02f, MixerDb("SEVolume"), 2);
        Assert.Equal("60", Text("BGMVolumeText"));
    }

    [Fact]
    public void VolumeStepButtonsSnapToTenthsAndStartFromZeroWhenMuted()
    {
        Start();
        Do("frames 1", "click Sound/StartButton", "frames 65");

        // From 0.47, up snaps to the next tenth, 0.5, and down to the one below, 0.4, instead of
        // adding or removing 0.1.
        Do("slide BGMSlider 0.47", "click BGMVolume/VolumeUpButton");
        Assert.Equal("50", Text("BGMVolumeText"));
        Do("slide BGMSlider 0.47", "click BGMVolume/VolumeDownButton");
        Assert.Equal("40", Text("BGMVolumeText"));

        // Tenths reached by steps carry float noise (0.20000002) and still step on.
        Do("slide BGMSlider 1");
        // Nine downs from 1 reach 0.1; of the two more, the second finds nothing left to remove,
        // so the level stops at 0.
        Do(Enumerable.Repeat("click BGMVolume/VolumeDownButton", 9).ToArray());
        Assert.Equal("10", Text("BGMVolumeText"));
        Do("click BGMVolume/VolumeDownButton", "click BGMVolume/VolumeDownButton");
        Assert.Equal("0", Text("BGMVolumeText"));
        Assert.Equal(-80f, MixerDb("BGMVolume"));
        // Seven ups from 0 give 0.7; one down and two ups then end at 0.8.
        Do(Enumerable.Repeat("click BGMVolume/VolumeUpButton", 7).ToArray());
        Do("click BGMVolume/VolumeDownButton", "click BGMVolume/VolumeUpButton", "click BGMVolume/VolumeUpButton");
        Assert.Equal("80", Text("BGMVolumeText"));

        // Muted at 0.8: up unmutes from 0, so one step gives 0.1.
        Do("click SEVolume/SpeakerButton", "click SEVolume/VolumeUpButton");
        Assert.Equal("10", Text("SEVolumeText"));
        // One tenth is 20 log10 0.1, so -20 dB.
        Assert.Equal(-20f, MixerDb("SEVolume"), 2);
    }

    [Fact]
    public void CombinedMuteCyclesBgmSeBothAndBackAndIsKept()
    {
        Start();
        Do("frames 1");
        // The default levels in decibels: 0.5 is about -6.02 and 0.8 about -1.94.
        float bgm = Db(0.5f), se = Db(0.8f);

        // Shift M and the switch button step through the same cycle: BGM off, SE off, both off,
        // all on. Each muted channel reads -80, and the other keeps its level.
        Do("key shift M");
        Assert.Equal(-80f, MixerDb("BGMVolume"));
        Assert.Equal(se, MixerDb("SEVolume"), 2);
        Assert.Equal("BGMOff", Sprite("AudioSwitch/SwitchButton"));

        Do("click AudioSwitch/SwitchButton");
        Assert.Equal(bgm, MixerDb("BGMVolume"), 2);
        Assert.Equal(-80f, MixerDb("SEVolume"));
        Assert.Equal("SEOff", Sprite("AudioSwitch/SwitchButton"));

        Do("key shift M");
        Assert.Equal(-80f, MixerDb("BGMVolume"));
        Assert.Equal(-80f, MixerDb("SEVolume"));
        Assert.Equal("AudioOff", Sprite("AudioSwitch/SwitchButton"));

        Do("click AudioSwitch/SwitchButton");
        Assert.Equal(bgm, MixerDb("BGMVolume"), 2);
        Assert.Equal(se, MixerDb("SEVolume"), 2);
        Assert.Equal("AudioOn", Sprite("AudioSwitch/SwitchButton"));

        // The key alone (no Shift) does nothing; SE off is kept for the next run.
        Do("key M");
        Assert.Equal("AudioOn", Sprite("AudioSwitch/SwitchButton"));
        // Two steps from AudioOn land on SE off, which the next run restores, including an SE text
        // of 0.
        Do("key shift M", "key shift M");
        Start();
        Do("frames 1");
        Assert.Equal(bgm, MixerDb("BGMVolume"), 2);
        Assert.Equal(-80f, MixerDb("SEVolume"));
        Assert.Equal("SEOff", Sprite("AudioSwitch/SwitchButton"));
        Assert.Equal("0", Text("SEVolumeText"));
    }

    [Fact]
    public void LevelMetersReadTheirSourcesAndShowTheFloorForSilence()
    {
        Start("AudioManagerDemo");
        Do("frames 1");
        Assert.Equal(1, LogCount("Audio play BGM/maou_bgm_acoustic41"));
        Assert.True(BGMManager.Instance.IsPlaying());
        var meters = new[] { "BGMMeterL", "BGMMeterR", "SEMeterL", "SEMeterR" };
        // All four meters begin full, and the test sets the master's left level to 1 itself, so a
        // reading of 0 later shows the values were rewritten.
        Assert.All(meters, m => Assert.Equal(1f, Find<Image>(m).fillAmount));
        var master = Find<MasterLevel>("MasterLevel");
        master.materialL.SetFloat("_level", 1f);

        // Three frames after the sound dialog opens, every meter and both master levels read 0,
        // the floor for silence.
        Do("click Sound/StartButton", "frames 3");

        Assert.All(meters, m => Assert.Equal(0f, Find<Image>(m).fillAmount));
        Assert.Equal(0f, master.materialL.GetFloat("_level"));
        Assert.Equal(0f, master.materialR.GetFloat("_level"));
    }

    [Fact]
    public void HelpPagePausesTheGameWhileOpenAndResumesOnClose()
    {
        Start();
        // The credits' character walk is a tween running in scaled time.
        Do("frames 1", "click Credits/StartButton", "frames 90");
        // Reads the credits' playerController member and watches its transform to follow the walk
        // tween.
        var player = ((Component)Find<CreditSystem.CreditSystem>("Credits").Get("playerController")).transform;

        Do("click Help/StartButton", "frames 65");
        // While the help page is open the time scale is 0, so over 30 frames neither the walk nor
        // Time.time moves.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("HelpText: Choose a mode", Do("show"));
        var x = player.localPosition.x;
        var time = Time.time;
        Do("frames 30");
        Assert.Equal(x, player.localPosition.x);
        Assert.Equal(time, Time.time);

        Do("click Help/CloseButton", "frames 65");
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("HelpText", Do("show"));
        // Closing the page restores scale 1, and the walk moves on from where it stopped.
        Assert.NotEqual(x, player.localPosition.x);

        // Shift H opens and closes help the same way, pausing and resuming time.
        Do("key shift H", "frames 65");
        Assert.Equal(0f, Time.timeScale);
        Do("key shift H", "frames 65");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ScreenshotKeyPlaysTheShotAndTheSceneDirectorWritesThePng()
    {
        ToSongList();
        // The file name carries a yyyyMMddHHmmss stamp; the lower bound starts one second early in
        // case the second turns over before the shot.
        var before = DateTime.Now.AddSeconds(-1).ToString("yyyyMMddHHmmss");

        Do("key shift P");

        Assert.Equal(1, LogCount("Audio play SE/Shutter"));
        // The director logs the written file's full path after the Screenshot prefix, exactly
        // once.
        var line = Log.Single(l => l.StartsWith("Screenshot "));
        var file = line.Substring("Screenshot ".Length);
        try
        {
            Assert.Equal(Path.Combine(Screenshots, "Screenshots"), Path.GetDirectoryName(file));
            var name = Path.GetFileNameWithoutExtension(file);
            Assert.StartsWith("MusicSelectScene_", name);
            // Skipping the 17 characters of MusicSelectScene_ leaves the fixed-width stamp, so
            // ordinal order matches time order.
            Assert.True(string.CompareOrdinal(name.Substring(17), before) >= 0);
            var png = File.ReadAllBytes(file);
            // In a PNG, the IHDR width and height are big-endian 32-bit values at bytes 16..19 and
            // 20..23; the shot must be 1920 by 1080.
            Assert.Equal(1920, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(1080, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        }
        finally { File.Delete(file); }

        // The help module's demo names its shots by stage, in its own folder.
        Start("HelpSystemDemo");
        Do("frames 1", "key shift P");
        file = Log.Last(l => l.StartsWith("Screenshot ")).Substring("Screenshot ".Length);
        try
        {
            // This scene writes into a jalvetor subfolder and prefixes the file name with its
            // stage, stage1 here.
            Assert.Equal(Path.Combine(Screenshots, "jalvetor", "Screenshots"), Path.GetDirectoryName(file));
            Assert.StartsWith("HelpSystemDemo_stage1_", Path.GetFileName(file));
        }
        finally
        {
            File.Delete(file);
            // The whole subfolder is removed as well as the file.
            Directory.Delete(Path.Combine(Screenshots, "jalvetor"), true);
        }
    }

    [Fact]
    public void MouseLineFollowsThePointerDropsOldPointsAndCursorToggles()
    {
        Start();
        Do("frames 1");
        var line = Find<UILineRenderer>("MouseLineRenderer");
        // The trail starts hidden; shift L shows it and plays a click sound.
        Assert.False(line.gameObject.activeInHierarchy);

        Do("key shift L", "mouse 100 100", "mouse 200 300");
        Assert.True(line.gameObject.activeInHierarchy);
        Assert.Equal(1, LogCount("Audio play SE/Cutter(Click)"));
        // Points are stored relative to the centre of a 1920 by 1080 screen: (100, 100) becomes
        // (-860, -440) and (200, 300) becomes (-760, -240).
        Assert.Contains(new Vector2(-860, -440), line.points);
        Assert.Equal(new Vector2(-760, -240), line.points.Last());
        Assert.True(line.PopulateMesh().currentVertCount > 0);

        // After 125 frames, past two seconds, the older point has dropped. The remaining points
        // all repeat the last position, and identical points produce no vertices.
        Do("frames 125");
        Assert.DoesNotContain(new Vector2(-860, -440), line.points);
        Assert.All(line.points, p => Assert.Equal(new Vector2(-760, -240), p));
        Assert.Equal(0, line.PopulateMesh().currentVertCount);

        // With the help page open time is paused, and points older than 2 s still drop.
        Do("key shift H", "frames 365");
        Assert.Equal(0f, Time.timeScale);
        // After 365 paused frames the count stays within 121, about two seconds of frames plus
        // one, so points still age while the time scale is 0.
        Assert.True(line.points.Count <= 121, $"{line.points.Count} points");
        Do("key shift H", "frames 65");

        Do("key shift L");
        Assert.False(line.gameObject.activeInHierarchy);
        // Hiding the trail plays a different sound, Cancel8.
        Assert.Equal(1, LogCount("Audio play SE/Cancel8"));

        Do("key shift C");
        Assert.False(Cursor.visible);
        Do("key shift C");
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void ReturnAsksFirstThenGoesBackFromTheSongListAndFromAPlayScene()
    {
        ToSongList();
        var returnSystem = Find<ReturnSystem.ReturnSystem>("Return");
        var main = MainPanel(returnSystem);

        // The return dialog pauses time like help does; No closes it, resumes time and leaves the
        // song list in place.
        Do("click Return/StartButton", "frames 65");
        Assert.Contains("ReturnText: Go back?", Do("show"));
        Assert.Equal(0f, Time.timeScale);
        Do("click Return/NoButton", "frames 65");
        Assert.False(main.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("MusicSelectScene", Engine.ActiveSceneName);

        // Shift R opens the same dialog; Yes, given 125 frames for the fade, goes back to the
        // title and closes the dialog.
        Do("key shift R", "frames 65");
        Assert.True(main.activeSelf);
        Do("click Return/YesButton", "frames 125");
        Assert.Equal("TitleScene", Engine.ActiveSceneName);
        Assert.False(main.activeSelf);
        // No return from the title.
        Assert.StartsWith("click: no active", Do("click Return/StartButton"));

        // From a play scene reached through the song list, Yes goes back one step, to the song
        // list and not the title.
        Do("click KeyboardPlayButton", "frames 125", "click MusicItem0", "frames 125");
        Assert.Equal("KeyboardPlayScene", Engine.ActiveSceneName);
        Do("click Return/StartButton", "frames 65", "click Return/YesButton", "frames 125");
        Assert.Equal("MusicSelectScene", Engine.ActiveSceneName);
    }

    [Fact]
    public void ReturnDemoDirectorAnswersTheEvent()
    {
        Start("ReturnSystemDemo");
        Do("frames 1", "click Return/StartButton", "frames 65", "click Return/YesButton");
        // The demo scene's handler writes its fixed message once for the Yes.
        Assert.Equal(1, LogCount("シーンのリターン処理を書いてください。"));
    }

    [Fact]
    public void ExitAsksFirstAndYesQuits()
    {
        Start();
        // Escape opens the exit dialog as its start button does.
        Do("frames 1", "key Escape", "frames 65");
        Assert.Contains("ExitText: Quit the program?", Do("show"));
        Do("click Exit/NoButton", "frames 65");
        Assert.DoesNotContain("ExitText", Do("show"));
        // No closes the dialog without requesting a quit.
        Assert.False(Engine.QuitRequested);

        Do("click Exit/StartButton", "frames 65", "click Exit/YesButton");
        Assert.True(Engine.QuitRequested);
        // Yes requests quitting and logs Application.Quit once.
        Assert.Equal(1, LogCount("Application.Quit"));
    }

    [Fact]
    public void ExitYesEndsThePlayerWithExitCodeZero()
    {
        var dll = Path.Combine(Path.GetDirectoryName(typeof(SystemDialogTests).Assembly.Location), "Player.dll");
        var psi = new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
        // The harness's UserData folder is passed to the child through the same variable that
        // StartTests sets.
        psi.Environment["PROGRAM_USER_DATA"] = UserData;
        using var p = Process.Start(psi);
        // Input stays open: the player has to end by itself, before the show after the yes.
        p.StandardInput.WriteLine("frames 1");
        p.StandardInput.WriteLine("click Exit/StartButton");
        p.StandardInput.WriteLine("frames 65");
        p.StandardInput.WriteLine("click Exit/YesButton");
        p.StandardInput.WriteLine("show");
        p.StandardInput.Flush();
        // The wait succeeds only if the player ends on its own, since its input stays open.
        Assert.True(p.WaitForExit(60000));
        var output = p.StandardOutput.ReadToEnd();
        Assert.Equal(0, p.ExitCode);
        // Output that ends at Application.Quit shows the show command after the yes never ran.
        Assert.EndsWith("Application.Quit", output.TrimEnd());
    }

    [Fact]
    public void CreditsSlideInRunTheCharacterWalkAndSlideOut()
    {
        Start();
        Do("frames 1", "click Credits/StartButton");
        var credits = Find<CreditSystem.CreditSystem>("Credits");
        var main = MainPanel(credits);
        var entertainment = (GameObject)credits.Get("entertainment");
        var animator = ((Component)credits.Get("playerController")).GetComponent<Animator>();
        // Right after the click, the main panel and the character stage are both active, and the
        // animator is already in its run loop.
        Assert.True(main.activeSelf && entertainment.activeSelf);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("RunA(PropC)_Front@loop"));
        Assert.Contains("CreditTitle: Credits", Do("show"));

        Do("frames 65");
        // After the 65 frame slide, the panel is centred at half the screen width.
        Assert.Equal(Screen.width * 0.5f, main.transform.position.x, 1);
        // The animator's Status parameter steps 0, 1, 2 as the walk advances: 1 after 185 more
        // frames, 2 after 180 more.
        Assert.Equal(0, animator.GetInteger("Status"));
        Do("frames 185");
        Assert.Equal(1, animator.GetInteger("Status"));
        Do("frames 180");
        Assert.Equal(2, animator.GetInteger("Status"));

        // Closing slides the panel out, deactivates both objects and removes the title text.
        Do("click Credits/CloseButton", "frames 65");
        Assert.False(main.activeSelf || entertainment.activeSelf);
        Assert.DoesNotContain("CreditTitle", Do("show"));
    }
}
