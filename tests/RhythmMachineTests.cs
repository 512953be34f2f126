using System.Linq;
using MidiPlayerTK;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rhythm machine, reached as the player does: title → RhythmMachineButton. The patterns come
/// from RhythmPatternInfos.sqlite: Rock (MAIN 120 BPM, pads 36 38 42 46 45 47 50 49, fills 1 and 2)
/// and Pop (MAIN 100 BPM, pads 36 39 42 46 37 54 51 49, fill 1). The files play drums on channel 9
/// at velocities 80 to 110; the pads sound on the stream player's channel 9 at velocity 100.
/// A MAIN pattern is two bars (4 s at 120 BPM), a fill one bar.
/// </summary>
public class RhythmMachineTests : GameTest
{
    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Opens the rhythm machine and runs until the sound font has loaded the first pattern.</summary>
    private void OpenMachine()
    {
        Start();
        Do("click RhythmMachineButton", "frames 125");
        for (int i = 0; i < 60 && Text("PatternNameText") == ""; i++) Do("frames 1");
        Assert.Equal("RhythmMachineScene", Scene);
    }

    private static string Text(string name) => Game.Find(name).GetComponent<TextMeshProUGUI>().text;

    private static string Sprite(string pad) => Game.Find(pad).GetComponent<Button>().image.sprite.name;

    private static MidiExternalPlayer Player => Object.FindAnyObjectByType<MidiExternalPlayer>();

    /// <summary>The log lines written while the commands ran.</summary>
    private string[] During(params string[] commands)
    {
        int from = Log.Count;
        Do(commands);
        return Log.Skip(from).ToArray();
    }

    private static string[] Starts(string[] lines) => lines.Where(l => l.StartsWith("再生開始")).ToArray();

    [Fact]
    public void PadsPlayTheirDrumNoteOnEnterAndPressButClickOnlyIgnoresEnter()
    {
        OpenMachine();
        // Hover play is on once the sound font has loaded; staying on a pad plays it once.
        Assert.Equal(new[] { "MIDI NoteOn ch9 note36 vel100" }, During("enter Pad0", "enter Pad0").Where(l => l.StartsWith("MIDI NoteOn")));
        Assert.Contains("MIDI NoteOn ch9 note36 vel100", During("exit Pad0", "enter Pad0"));
        Assert.Contains("MIDI NoteOn ch9 note49 vel100", During("down Pad7", "up Pad7"));
        Assert.Contains("MIDI NoteOn ch9 note42 vel100", During("click Pad2"));

        Do("click ClickOnlyButton");
        Assert.DoesNotContain(During("exit Pad1", "enter Pad1", "exit Pad1"), l => l.StartsWith("MIDI NoteOn"));
        Assert.Contains("MIDI NoteOn ch9 note38 vel100", During("click Pad1"));
    }

    [Fact]
    public void TheFirstPatternLoadsStoppedPlaysWithGlowingPadsLoopsAndStops()
    {
        OpenMachine();
        Assert.Equal("ロック", Text("PatternNameText"));
        Assert.Equal("120", Text("BPMValueText"));
        Assert.False(Player.MPTK_IsPlaying);
        Assert.DoesNotContain(During("frames 30"), l => l.StartsWith("MIDI NoteOn"));

        // The first beat: crash 49, hi-hat 42 and kick 36 light pads 7, 2 and 0, which go back at
        // their note-offs.
        var first = During("click PlayButton", "frames 1");
        Assert.Contains("再生開始: rock_main tempo=120", first);
        Assert.Contains("MIDI NoteOn ch9 note36 vel110", first);
        Assert.Equal(new[] { "Pad0Glow", "Pad1Normal", "Pad2Glow", "Pad7Glow" }, new[] { "Pad0", "Pad1", "Pad2", "Pad7" }.Select(Sprite));
        while (LogCount("MIDI NoteOff ch9 note36") == 0) Do("frames 1");
        Assert.Equal("Pad0Normal", Sprite("Pad0"));
        while (LogCount("MIDI NoteOn ch9 note38") == 0) Do("frames 1");
        Assert.Equal("Pad1Glow", Sprite("Pad1"));

        // Two bars later it starts again from the top.
        var loop = During("frames 240");
        Assert.Equal(new[] { "再生開始: rock_main tempo=120" }, Starts(loop));
        Assert.Contains("MIDI NoteOn ch9 note49 vel110", loop);
        Assert.True(Player.MPTK_IsPlaying);

        Do("click StopButton");
        Assert.False(Player.MPTK_IsPlaying);
        Assert.DoesNotContain(During("frames 300"), l => l.StartsWith("MIDI NoteOn") || l.StartsWith("再生開始"));
    }

    [Fact]
    public void AFillPlaysTheGenresFillAtTheCurrentBpmAndThenTheMainPatternResumes()
    {
        OpenMachine();
        Do("click PlayButton", "frames 60", "click BPMDownButton", "click BPMDownButton");
        var fill = During("click Fill1", "frames 2");
        Assert.Contains("再生開始: rock_fill_2 tempo=118", fill);
        Assert.Equal(118, Player.MPTK_Tempo);

        // One bar at 118 BPM is about 122 frames; then the main pattern plays on at the same tempo.
        var after = During("frames 130");
        Assert.Equal(new[] { "再生開始: rock_main tempo=118" }, Starts(after));
        Assert.Contains("MIDI NoteOn ch9 note36 vel110", after.SkipWhile(l => !l.StartsWith("再生開始")));
        // Fill buttons beyond the genre's fills do nothing.
        Assert.DoesNotContain(During("click Fill2", "frames 2"), l => l.StartsWith("再生開始"));
        Assert.True(Player.MPTK_IsPlaying);
    }

    [Fact]
    public void AFillChainResumesTheMainPatternButAFillFromStopLeavesItStopped()
    {
        OpenMachine();
        Do("click PlayButton", "frames 30", "click Fill0", "frames 30");
        var chain = During("click Fill1", "frames 125");
        Assert.Equal(new[] { "再生開始: rock_fill_2 tempo=120", "再生開始: rock_main tempo=120" }, Starts(chain));

        Do("click StopButton");
        var single = During("click Fill0", "frames 300");
        Assert.Equal(new[] { "再生開始: rock_fill_1 tempo=120" }, Starts(single));
        Assert.False(Player.MPTK_IsPlaying);
        // Play then starts the main pattern again, not the fill.
        Assert.Contains("再生開始: rock_main tempo=120", During("click PlayButton", "frames 1"));
    }

    [Fact]
    public void APatternListedAfterFillRowsLoadsItsOwnRow()
    {
        // Pop's MAIN row moved behind every FILL row: the list still shows Rock, Pop.
        ChangeStreamingDb("RhythmPatternInfos.sqlite", "update info set id = 6 where id = 2");
        OpenMachine();
        Do("click PatternListButton", "frames 32");
        Assert.Contains("再生開始: pop_main tempo=100", During("click PatternItem1", "frames 2"));
        Assert.Equal("ポップ", Text("PatternNameText"));
    }

    [Fact]
    public void ThePatternListLoadsATappedPatternWithItsNameBpmPadsAndFillsAndCloseStopsAndHidesIt()
    {
        OpenMachine();
        Do("click PatternListButton", "frames 32");
        Assert.True(Game.Find("PatternItem0/Checkmark") != null);
        Assert.True(Game.Find("PatternItem1/Checkmark") == null);
        Assert.Equal("ポップ", Game.Find("PatternItem1/NameText").GetComponent<TextMeshProUGUI>().text);

        var chosen = During("click PatternItem1", "frames 2");
        Assert.Contains("再生開始: pop_main tempo=100", chosen);
        Assert.Equal("ポップ", Text("PatternNameText"));
        Assert.Equal("100", Text("BPMValueText"));
        Assert.True(Game.Find("PatternItem0/Checkmark") == null);
        Assert.True(Game.Find("PatternItem1/Checkmark") != null);

        Do("click PatternListPanel/CloseButton", "frames 32");
        Assert.Null(Game.Find("ListPanel"));
        Assert.Null(Game.Find("CoverPanel"));
        Assert.False(Player.MPTK_IsPlaying);
        Assert.DoesNotContain(During("frames 60"), l => l.StartsWith("MIDI NoteOn"));

        // Pop's pads and its single fill.
        Assert.Contains("MIDI NoteOn ch9 note39 vel100", During("click Pad1"));
        Assert.Contains("再生開始: pop_fill_1 tempo=100", During("click Fill0", "frames 2"));
        Assert.DoesNotContain(During("click Fill1", "frames 2"), l => l.StartsWith("再生開始"));
    }

    [Fact]
    public void InEnglishThePatternsAreNamedInEnglish()
    {
        Start();
        Do("frames 1", "select LanguageDropdown 1", "click RhythmMachineButton", "frames 125");
        for (int i = 0; i < 60 && Text("PatternNameText") == ""; i++) Do("frames 1");
        Assert.Equal("Rock", Text("PatternNameText"));
        Do("click PatternListButton", "frames 32");
        Assert.Equal("Pop", Game.Find("PatternItem1/NameText").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void BpmButtonsChangeThePlayingTempo()
    {
        OpenMachine();
        Do("click PlayButton", "frames 3");
        Assert.Equal(120, Player.MPTK_Tempo);
        Do("click BPMUpButton", "click BPMUpButton");
        Assert.Equal("122", Text("BPMValueText"));
        Assert.Equal(122, Player.MPTK_Tempo);
        Assert.True(Player.MPTK_IsPlaying);
        // The loop restarts at the tempo chosen.
        Assert.Contains("再生開始: rock_main tempo=122", During("frames 240"));
        Do("click BPMDownButton");
        Assert.Equal("121", Text("BPMValueText"));
        Assert.Equal(121, Player.MPTK_Tempo);
    }

    [Fact]
    public void ReturnGoesBackToTheTitle()
    {
        OpenMachine();
        Do("key shift R", "frames 60", "click ReturnCanvas/YesButton", "frames 125");
        Assert.Equal("TitleScene", Scene);
    }
}
