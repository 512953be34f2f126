using System.Collections.Generic;
using System.Linq;
using GuitarPlay;
using MidiPlayerTK;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The guitar and rhythm play scenes, reached as the player does: title → guitar or rhythm mode →
/// a song. Song 1 (01_sunny_steps, D, 120 BPM) has its melody on channel 3 and its chords on
/// channel 15 (0-based) at velocity 90, changing every bar (2 s): D, Bm, G, A7 …; the strings sound
/// on the stream channel 15 at velocity 100.
/// </summary>
public class GuitarRhythmTests : GameTest
{
    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Opens song item N of the list in the given mode, and runs until the song plays.</summary>
    private void OpenSong(string modeButton, int item = 0)
    {
        Start();
        Do($"click {modeButton}", "frames 125", $"click MusicItem{item}");
        for (int i = 0; i < 120 && LogCount("再生開始") == 0; i++) Do("frames 1");
    }

    private static string Text(string name) => Game.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;

    /// <summary>The log lines written while the commands ran.</summary>
    private string[] During(params string[] commands)
    {
        int from = Log.Count;
        Do(commands);
        return Log.Skip(from).ToArray();
    }

    private static string[] NoteOns(IEnumerable<string> lines) => lines.Where(l => l.StartsWith("MIDI NoteOn")).ToArray();

    [Fact]
    public void GuitarFollowsTheChordsAndAStringPlaysItsVoicingNoteOctaveShiftedAndShakes()
    {
        OpenSong("GuitarPlayButton");
        Assert.Equal("GuitarPlayScene", Scene);
        Assert.Contains("MIDI PatchChange ch15 patch24", Log);
        Assert.Equal("D", Text("ChordText"));
        Assert.Null(Game.Find("NaviLampButton"));

        // D: A2 D3 F#3 A3 D4 F#4, string 0 the lowest; exit stops it.
        Assert.Equal(new[] { "MIDI NoteOn ch15 note45 vel100" }, NoteOns(During("enter NoteLoap0")));
        Assert.Contains("MIDI NoteOff ch15 note45", During("exit NoteLoap0"));
        Assert.Equal(new[] { "MIDI NoteOn ch15 note66 vel100" }, NoteOns(During("enter NoteLoap5", "exit NoteLoap5")));

        // The string entered shakes, the others keep still, and it comes back to rest.
        var loap = Game.Find("Loap2").transform;
        var rest = loap.localPosition;
        Do("enter NoteLoap2", "exit NoteLoap2");
        Assert.NotEqual(rest, loap.localPosition);
        Assert.Equal(Vector3.zero, Game.Find("Loap3").transform.localPosition);
        Do("frames 30");
        Assert.Equal(rest, loap.localPosition);

        // A bar later the chord is Bm (B2 F#3 B3 D4 F#4): string 2 is F#3, an octave up F#4.
        Do("frames 120");
        Assert.Equal("Bm", Text("ChordText"));
        Assert.Contains("MIDI NoteOn ch15 note66 vel100", During("enter NoteLoap2", "exit NoteLoap2"));
        Do("click KeyUpButton");
        Assert.Contains("MIDI NoteOn ch15 note78 vel100", During("enter NoteLoap2", "exit NoteLoap2"));
    }

    [Fact]
    public void AFlatChordPlaysFromItsRootAsItsSharpSpellingDoesAndASlashChordFromItsRoot()
    {
        OpenSong("GuitarPlayButton");
        Do("click StopButton");
        // String 1 is the root: Bb's A#3 (58), C/E's C3 (48).
        Compose.Event<GameEventWithString>("FileChordChange").Raise("Bb");
        Assert.Equal(new[] { "MIDI NoteOn ch15 note58 vel100" }, NoteOns(During("enter NoteLoap1", "exit NoteLoap1")));
        Compose.Event<GameEventWithString>("FileChordChange").Raise("C/E");
        Assert.Equal(new[] { "MIDI NoteOn ch15 note48 vel100" }, NoteOns(During("enter NoteLoap1", "exit NoteLoap1")));
    }

    [Fact]
    public void ClickOnlyGuitarStringsPlayOnPressNotOnEnter()
    {
        OpenSong("GuitarPlayButton");
        Do("click ClickOnlyButton");
        Assert.DoesNotContain(NoteOns(During("enter NoteLoap1", "exit NoteLoap1")), l => l.EndsWith("vel100"));
        Assert.Contains("MIDI NoteOn ch15 note50 vel100", During("down NoteLoap1"));
        Assert.Contains("MIDI NoteOff ch15 note50", During("up NoteLoap1"));
    }

    [Fact]
    public void ControllerPausesResumesStopsAndRestartsTheSongRaisingEachStatus()
    {
        OpenSong("GuitarPlayButton");
        var statuses = new List<int>();
        Compose.Event<GameEventWithInt>("PlayStatusChange").RegisterListener(statuses.Add);
        Do("frames 30");

        // Play while playing does nothing; Pause holds the song where it is.
        Do("click PlayButton", "click PauseButton");
        var bars = Text("PlayTimeText");
        Assert.Empty(NoteOns(During("frames 120")));
        Assert.Equal(bars, Text("PlayTimeText"));
        Assert.Equal("D", Text("ChordText"));
        Assert.DoesNotContain(During("click PauseButton"), l => l.StartsWith("MIDI"));

        // Play resumes from there, not from the start: Bm (a bar, 120 frames, after the start)
        // comes after the rest of the bar only.
        Do("click PlayButton");
        Assert.Equal(1, LogCount("再生開始"));
        int frames = 0;
        for (; frames < 120 && Text("ChordText") != "Bm"; frames++) Do("frames 1");
        Assert.Equal("Bm", Text("ChordText"));
        Assert.InRange(frames, 70, 90);

        // Stop clears the chord and nothing sounds; Play starts the song again from the start.
        Do("click StopButton");
        Assert.Equal("", Text("ChordText"));
        Assert.Empty(NoteOns(During("frames 60")));
        Do("click StopButton");
        Do("click PlayButton", "frames 2");
        Assert.Equal(2, LogCount("再生開始: 01_sunny_steps"));
        Assert.Equal("D", Text("ChordText"));
        Assert.StartsWith("残り小節: 07|", Text("PlayTimeText"));
        Assert.Equal(new[] { (int)NoteDatas.PlayStatus.Pause, (int)NoteDatas.PlayStatus.Play, (int)NoteDatas.PlayStatus.Stop, (int)NoteDatas.PlayStatus.Play }, statuses);
    }

    [Fact]
    public void RhythmPlayCountsBarsShowsChordsMutesTheMelodySetsTheTempoAndHoldsWhileHelpIsOpen()
    {
        OpenSong("RhythmPlayButton");
        Assert.Equal("RhythmPlayScene", Scene);
        Assert.Contains("MIDI NoteOn ch3 note69 vel100", Log);
        Assert.Equal("D", Text("ChordText"));
        Assert.Null(Game.Find("KeyUpButton"));
        Assert.Null(Game.Find("NaviLampButton"));

        Do("frames 1");
        var bars = Text("PlayTimeText");
        Assert.Matches(@"^残り小節: 07\|\d\d\|\d{3}$", bars);
        Do("frames 120");
        Assert.Equal("Bm", Text("ChordText"));
        Assert.Equal(bars.Replace("07|", "06|"), Text("PlayTimeText"));

        // The melody button mutes the melody channel; the accompaniment plays on.
        Do("click MelodyButton");
        var muted = During("frames 120");
        Assert.DoesNotContain(muted, l => l.StartsWith("MIDI NoteOn ch3 "));
        Assert.Contains(muted, l => l.StartsWith("MIDI NoteOn ch4 "));

        Assert.Equal("120", Text("BPMValueText"));
        Do("click BPMUpButton", "click BPMUpButton");
        Assert.Equal("122", Text("BPMValueText"));
        Assert.Equal(122, Find<MidiFilePlayer>().MPTK_Tempo);

        // While the help page is open the game is paused, and the song with it.
        Do("key shift H", "frames 65");
        bars = Text("PlayTimeText");
        Assert.Empty(NoteOns(During("frames 120")));
        Assert.Equal(bars, Text("PlayTimeText"));
        Do("key shift H", "frames 65");
        Assert.NotEmpty(NoteOns(During("frames 120")));
    }

    [Fact]
    public void EachSceneReturnsToItsSongList()
    {
        OpenSong("GuitarPlayButton");
        Assert.True(Game.Find("GuitarPick").activeInHierarchy);
        Do("key shift R", "frames 60", "click ReturnCanvas/YesButton", "frames 125");
        Assert.Equal("MusicSelectScene", Scene);
        Assert.Null(Game.Find("GuitarPick"));
        Assert.Contains("ModeText: ギタープレイ", Do("show"));

        Log.Clear();
        OpenSong("RhythmPlayButton", 1);
        Assert.Equal("RhythmPlayScene", Scene);
        Assert.True(Game.Find("DrumSticks").activeInHierarchy);
        Do("key shift R", "frames 60", "click ReturnCanvas/YesButton", "frames 125");
        Assert.Equal("MusicSelectScene", Scene);
        Assert.Contains("MusicItem1", Game.ActiveObjects().Select(g => g.name));
        Assert.Contains("ModeText: リズムプレイ", Do("show"));
    }
}
