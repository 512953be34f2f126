using System.Linq;
using MultiTheremin;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The multi-theremin, reached as the player does: title → MultiThereminButton. The theremin
/// sounds on its own stream player, channel 0, square lead. Its boundary panel lies on screen at
/// x 225..1495 and y 160..880: x is the volume (10 px an expression step, 225 → 0, 1225 → 100)
/// and y the pitch, over three octaves around note 60 (42..78, 20 px a semitone: y 525 is 60.25).
/// </summary>
public class ThereminTests : GameTest
{
    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Opens the theremin with the pointer outside its panel, and runs until the sound font has loaded.</summary>
    private void Open()
    {
        Start();
        Do("mouse 100 100", "click MultiThereminButton", "frames 125");
        for (int i = 0; i < 120 && LogCount("MIDI PatchChange ch0 patch80") == 0; i++) Do("frames 1");
        Assert.Equal("MultiThereminScene", Scene);
        Do("frames 2");
    }

    /// <summary>The log lines written while the commands ran.</summary>
    private string[] During(params string[] commands)
    {
        int from = Log.Count;
        Do(commands);
        return Log.Skip(from).ToArray();
    }

    /// <summary>Holds the pointer at X Y for a second, and gives the theremin's lines meanwhile.</summary>
    private string[] PlayAt(int x, int y) => During($"mouse {x} {y}", "frames 60");

    private static string Last(string[] lines, string prefix) => lines.Last(l => l.StartsWith(prefix));

    private static string Text(string name) => Game.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;

    private static string[] Labels() => Game.ActiveObjects().Where(g => g.name == "OctaveLabel(Clone)")
        .Select(g => g.GetComponent<TMPro.TextMeshProUGUI>().text).ToArray();

    private static RectTransform[] Lines() => Game.ActiveObjects().Where(g => g.name == "OctaveLine(Clone)")
        .Select(g => (RectTransform)g.transform).ToArray();

    private static string Icon(string button) => Game.Find(button).GetComponent<Image>().sprite.name;

    [Fact]
    public void PointerInThePanelPlaysPitchFromHeightAndVolumeFromWidthUntilItLeaves()
    {
        Open();
        Assert.DoesNotContain(During("frames 30"), l => l.StartsWith("MIDI NoteOn"));

        // 60.25: note 60 bent a quarter semitone up (bend range 2: 8192 + 8192 / 8); volume 100.
        var played = PlayAt(1225, 525);
        Assert.Contains("MIDI NoteOn ch0 note60 vel100", played);
        Assert.Equal("MIDI PitchWheelChange ch0 9216", Last(played, "MIDI PitchWheelChange"));
        Assert.Equal("MIDI ControlChange ch0 Expression 100", Last(played, "MIDI ControlChange ch0 Expression"));

        // A semitone higher and half as loud: the note changes, the volume follows.
        played = PlayAt(725, 545);
        Assert.Contains("MIDI NoteOff ch0 note60", played);
        Assert.Contains("MIDI NoteOn ch0 note61 vel100", played);
        Assert.Equal("MIDI ControlChange ch0 Expression 50", Last(played, "MIDI ControlChange ch0 Expression"));

        // Leaving the panel fades the volume out and ends the note.
        var left = During("mouse 100 100", "frames 30");
        Assert.Contains("MIDI NoteOff ch0 note61", left);
        Assert.Equal("MIDI ControlChange ch0 Expression 0", Last(left, "MIDI ControlChange ch0 Expression"));
        Assert.DoesNotContain(left, l => l.StartsWith("MIDI NoteOn"));
    }

    [Fact]
    public void HoldToPlaySoundsOnlyWhilePressed()
    {
        Open();
        Do("click ClickOnlyButton");
        Assert.True(Find<ThereminController>().holdToPlay);
        Assert.DoesNotContain(PlayAt(1225, 525), l => l.StartsWith("MIDI NoteOn"));

        // The panel's middle is note 60.
        Assert.Contains("MIDI NoteOn ch0 note60 vel100", During("down BoundaryPanel", "frames 30"));
        var released = During("up BoundaryPanel", "frames 30");
        Assert.Contains("MIDI NoteOff ch0 note60", released);
        Assert.Equal("MIDI ControlChange ch0 Expression 0", Last(released, "MIDI ControlChange ch0 Expression"));
    }

    [Fact]
    public void ExpandAndLiftButtonsSetTheRangeAndRebuildTheOctaveLines()
    {
        Open();
        Assert.Equal(new[] { "C3", "C4", "C5" }, Labels());

        // Four octaves, 36..84: three quarters up is note 72.
        Do("click ExpandDownButton");
        Assert.Equal(new[] { "C2", "C3", "C4", "C5", "C6" }, Labels());
        Assert.Contains("MIDI NoteOn ch0 note72 vel100", PlayAt(1225, 700));
        Do("mouse 100 100", "frames 30");

        // Two octaves, 48..72; lifted a semitone, 49..73: C4 and C5 remain, C4 at 11/24 of the height.
        Do("click ExpandUpButton", "click ExpandUpButton");
        Assert.Equal(new[] { "C3", "C4", "C5" }, Labels());
        Do("click LiftUpButton");
        Assert.Equal(new[] { "C4", "C5" }, Labels());
        var line = Lines()[0];
        Assert.Equal(11f / 24f, line.anchorMin.y, 4);
        Assert.Equal(new Vector2(1f, 11f / 24f), line.anchorMax);
        Assert.Contains("MIDI NoteOn ch0 note61 vel100", PlayAt(1225, 520));

        Do("click LiftDownButton", "click LiftDownButton");
        Assert.Equal(new[] { "C3", "C4" }, Labels());
    }

    [Fact]
    public void PowerAddsTheFifthAndRotationSwapsTheAxes()
    {
        Open();
        Assert.Equal("PowerButtonOff", Icon("PowerButton"));
        Do("click PowerButton");
        Assert.Equal("PowerButtonOn", Icon("PowerButton"));
        var played = PlayAt(1225, 525);
        Assert.Contains("MIDI NoteOn ch0 note60 vel100", played);
        Assert.Contains("MIDI NoteOn ch0 note67 vel70", played);

        var off = During("click PowerButton", "frames 10");
        Assert.Equal("PowerButtonOff", Icon("PowerButton"));
        Assert.Contains("MIDI NoteOff ch0 note67", off);
        Assert.DoesNotContain("MIDI NoteOff ch0 note60", off);

        // Unswapped, (1225, 700) is note 69 at volume 100; swapped, x 1000/1270 of the width is
        // note 70.35 and y three quarters of the height is volume 95. The lines stand upright.
        Assert.Contains("MIDI NoteOn ch0 note69 vel100", PlayAt(1225, 700));
        Assert.Equal("RotationButtonOff", Icon("RotationButton"));
        Do("click RotationButton");
        Assert.Equal("RotationButtonOn", Icon("RotationButton"));
        var swapped = PlayAt(1225, 700);
        Assert.Contains("MIDI NoteOn ch0 note70 vel100", swapped);
        Assert.Equal("MIDI ControlChange ch0 Expression 95", Last(swapped, "MIDI ControlChange ch0 Expression"));
        Assert.All(Lines(), l => Assert.Equal((0f, 1f), (l.anchorMin.y, l.anchorMax.y)));

        Do("click RotationButton");
        Assert.Equal("RotationButtonOff", Icon("RotationButton"));
        Assert.Contains("MIDI NoteOn ch0 note69 vel100", PlayAt(1225, 700));
    }

    [Fact]
    public void KeyButtonsTransposeTheThereminBySemitones()
    {
        Open();
        Assert.Equal("C4", Text("KeyValueText"));
        Do("click KeyUpButton");
        Assert.Equal("C#4", Text("KeyValueText"));
        Assert.Contains("MIDI NoteOn ch0 note61 vel100", PlayAt(1225, 525));

        // Three down from C#: A#, and the octave lines move to A#.
        Do("click KeyDownButton", "click KeyDownButton", "click KeyDownButton");
        Assert.Equal("A#3", Text("KeyValueText"));
        Assert.Equal(new[] { "A#2", "A#3", "A#4" }, Labels());
        Assert.Contains("MIDI NoteOn ch0 note58 vel100", PlayAt(1225, 525));
    }

    [Fact]
    public void APickedSongSetsKeyTempoAndTitleAndPlaysWithItsChordsAndMelodyButton()
    {
        Open();
        Assert.True(Game.Find("ThereminPanel") != null);
        Assert.Null(Game.Find("MusicPlayPanel"));
        Assert.Null(Game.Find("BPMPanel"));
        Do("click ModeButton");
        Assert.Null(Game.Find("ThereminPanel"));
        Assert.NotNull(Game.Find("MusicPlayPanel"));
        Assert.NotNull(Game.Find("BPMPanel"));
        Assert.NotNull(Game.Find("MelodyButton"));

        // The list: one item a song; the song in D at 120 BPM moves the theremin two semitones up.
        Do("click PlayListButton", "frames 40");
        Assert.Equal("ちいさなワルツ", Text("PlayListItem1/TitleText"));
        Do("click PlayListItem0", "click LoadButton");
        Assert.Equal("D4", Text("KeyValueText"));
        Assert.Equal("120", Text("BPMValueText"));
        Assert.Equal("ひだまりステップ<size=-20>（サンプル）</size>", Text("MusicPlayPanel/TitleText"));
        Assert.Contains("MIDI NoteOn ch0 note62 vel100", PlayAt(1225, 525));
        Do("mouse 100 100", "click PlayList/CloseButton", "frames 40");
        Assert.Null(Game.Find("PlayListItem0"));

        Do("click PlayButton");
        for (int i = 0; i < 60 && Text("ChordText") == ""; i++) Do("frames 1");
        Assert.Equal("D", Text("ChordText"));
        Assert.Matches(@"^残り小節: 0\d\|\d\d\|\d{3}$", Text("PlayTimeText"));
        Do("frames 120");
        Assert.Equal("Bm", Text("ChordText"));

        // The melody button mutes the song's melody, channel 3 (the DB's channel 4).
        Do("click MelodyButton");
        var muted = During("frames 240");
        Assert.DoesNotContain(muted, l => l.StartsWith("MIDI NoteOn ch3 "));
        Assert.Contains(muted, l => l.StartsWith("MIDI NoteOn ch4 "));

        Do("click StopButton");
        Assert.Equal("", Text("ChordText"));
        Do("click ModeButton");
        Assert.NotNull(Game.Find("ThereminPanel"));
        Assert.Null(Game.Find("MusicPlayPanel"));
    }
}
