using System.Linq;
using ChordSequencer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The chord sequencer, reached as the player does: title → CodeSequencerButton. Its chord buttons
/// lie on a plane seen from above (100 screen pixels a world unit), inside the sequence area at
/// screen x 280..1520 and y 200..800; each is named "SeqBtn_" + its chord and sounds on the stream
/// channel 15. The songs: 1 "Sunny Steps" (D major, 120 BPM, 4/4, melody ch3, chords ch15),
/// 2 "Little Waltz" (G major, 96 BPM, 3/4, melody ch0, chords ch1).
/// </summary>
public class ChordSequencerTests : GameTest
{
    private static readonly string[] CMajor = { "C", "Dm", "Em", "F", "G", "Am", "Bdim" };

    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Opens the sequencer and runs until the sound font has loaded and the C major buttons are there.</summary>
    private void Open()
    {
        Start();
        Do("click CodeSequencerButton", "frames 125");
        for (int i = 0; i < 120 && LogCount("Spawned: 7/7") == 0; i++) Do("frames 1");
        Assert.Equal("CodeSequencerScene", Scene);
        Do("frames 2");
    }

    /// <summary>The log lines written while the commands ran.</summary>
    private string[] During(params string[] commands)
    {
        int from = Log.Count;
        Do(commands);
        return Log.Skip(from).ToArray();
    }

    private static string Text(string name) => Game.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;

    private static SequenceButton[] Buttons() => Game.ActiveObjects().Select(g => g.GetComponent<SequenceButton>())
        .Where(b => b != null).ToArray();

    private static string[] Chords() => Buttons().Select(b => b.chordName).ToArray();

    private static SequenceButton Button(string chord) => Game.Find("SeqBtn_" + chord).GetComponent<SequenceButton>();

    private static Bounds Box(SequenceButton b) => b.GetComponent<Collider>().bounds;

    private static Vector2 OnScreen(SequenceButton b) => Game.ScreenPoint(b.gameObject);

    private static bool Overlap(Bounds a, Bounds b)
        => a.min.x < b.max.x && a.max.x > b.min.x && a.min.z < b.max.z && a.max.z > b.min.z;

    private static string Icon(string button) => Game.Find(button).GetComponent<Image>().sprite.name;

    /// <summary>Opens the create panel and waits for its fade.</summary>
    private void OpenCreatePanel() => Do("click CreateButton", "frames 40");

    /// <summary>In the music mode, opens the play list, picks song item N and loads it (asked to confirm when chords are generated).</summary>
    private void LoadSong(int item, bool generateChords = true)
    {
        Do("click ModeButton", "click PlayListButton", "frames 40");
        if (!generateChords) Do("toggle ChordsGenerateToggle off");
        Do($"click PlayListItem{item}", "click LoadButton");
        if (generateChords) Do("click PlayListDeleteConfirmOverlay/YesButton");
        Do("frames 2", "click PlayList/CloseButton", "frames 40");
    }

    [Fact]
    public void TheKeysScaleGivesOneButtonPerDegreeAtStartAndAgainFromTheCreatePanel()
    {
        Open();
        Assert.Equal(CMajor, Chords());
        Assert.Equal(new[] { 69, 72, 76 }, Button("Am").notes);
        Assert.Equal("C4", Text("KeyValueText"));
        // Laid out in a row from left to right across the area, lowest chord first, half a
        // button (60 px) inside its edges.
        var xs = Buttons().Select(b => OnScreen(b).x).ToArray();
        Assert.Equal(xs.OrderBy(x => x), xs);
        Assert.InRange(xs.First(), 339f, 400f);
        Assert.InRange(xs.Last(), 1400f, 1461f);

        // A scale asks first, as it replaces every button; no keeps them.
        OpenCreatePanel();
        Do("select ScaleDropdown 1", "click ScaleCreateButton");
        Assert.Contains("MessageText: 今のコードはすべて削除されます。よろしいですか？", Do("show"));
        Do("click ScaleDeleteConfirmOverlay/NoButton", "frames 2");
        Assert.Equal(CMajor, Chords());

        // C natural minor.
        Do("click ScaleCreateButton", "click ScaleDeleteConfirmOverlay/YesButton", "frames 2");
        Assert.Equal(new[] { "Cm", "Ddim", "D#", "Fm", "Gm", "G#", "A#" }, Chords());
        Assert.Equal(new[] { 63, 67, 70 }, Button("D#").notes);
    }

    [Fact]
    public void CreatingAChordAddsItsButtonWhereNoOtherButtonIs()
    {
        Open();
        OpenCreatePanel();
        Assert.Equal("4", Game.Find("ChordOcInputField").GetComponent<TMPro.TMP_InputField>().text);

        // A m7 in octave 5; then G7 in octave 3 and C in octave 4 (the dropdowns' first entries).
        Do("select ChordBaseDropdown 9", "select ChordTypeDropdown 14", "click ChordOcUpButton", "click ChordCreateButton");
        Assert.Equal("5", Game.Find("ChordOcInputField").GetComponent<TMPro.TMP_InputField>().text);
        Do("select ChordBaseDropdown 7", "select ChordTypeDropdown 12", "click ChordOcDownButton", "click ChordOcDownButton", "click ChordCreateButton");
        Do("select ChordBaseDropdown 0", "select ChordTypeDropdown 0", "click ChordOcUpButton", "click ChordCreateButton");
        Do("click CreatePanel/CloseButton", "frames 40");
        Assert.Null(Game.Find("CreatePanel"));

        Assert.Equal(CMajor.Concat(new[] { "Am7", "G7", "C" }), Chords());
        Assert.Equal(new[] { 81, 84, 88, 91 }, Button("Am7").notes);
        Assert.Equal(new[] { 55, 59, 62, 65 }, Button("G7").notes);
        Assert.Equal(new[] { 7, 8, 9 }, Buttons().Skip(7).Select(b => b.id));
        var all = Buttons();
        for (int i = 7; i < all.Length; i++)
        {
            var p = OnScreen(all[i]);
            Assert.InRange(p.x, 340f, 1460f);
            Assert.InRange(p.y, 240f, 760f);
            for (int j = 0; j < all.Length; j++)
                if (j != i) Assert.False(Overlap(Box(all[i]), Box(all[j])), $"{all[i].chordName} overlaps {all[j].chordName}");
        }
    }

    [Fact]
    public void EnteringOrPressingAButtonSoundsAndShakesItUntilItIsLeftOrReleased()
    {
        Open();
        var c = Button("C");
        var visual = c.transform.Find("Visual");

        var entered = During("enter SeqBtn_C", "frames 2");
        Assert.Equal(new[] { "MIDI NoteOn ch15 note60 vel100", "MIDI NoteOn ch15 note64 vel100", "MIDI NoteOn ch15 note67 vel100" },
            entered.Where(l => l.StartsWith("MIDI")));
        Assert.NotEqual(Vector3.zero, visual.localPosition);
        Assert.Equal(new[] { "MIDI NoteOff ch15 note60", "MIDI NoteOff ch15 note64", "MIDI NoteOff ch15 note67" },
            During("exit SeqBtn_C").Where(l => l.StartsWith("MIDI")));
        Assert.Equal(Vector3.zero, visual.localPosition);

        // Click only: entering plays nothing; pressing plays, releasing stops.
        Do("click ClickOnlyButton");
        Assert.DoesNotContain(During("enter SeqBtn_Am", "exit SeqBtn_Am"), l => l.StartsWith("MIDI"));
        Assert.Contains("MIDI NoteOn ch15 note76 vel100", During("down SeqBtn_Am"));
        Assert.NotEqual(Vector3.zero, Button("Am").transform.Find("Visual").localPosition);
        Assert.Contains("MIDI NoteOff ch15 note76", During("up SeqBtn_Am"));
        Assert.Equal(Vector3.zero, Button("Am").transform.Find("Visual").localPosition);
    }

    [Fact]
    public void DraggingMovesAButtonWithinTheWallsAndScrollingResizesItDownToItsMinimum()
    {
        Open();
        var g = Button("G");
        var from = OnScreen(g);

        // Up into the free space above the row, held until it has come to rest under the pointer.
        Do($"drag SeqBtn_G {from.x} {from.y + 150} 60", "frames 30");
        var moved = OnScreen(g);
        Assert.InRange(moved.x, from.x - 5, from.x + 5);
        Assert.InRange(moved.y, from.y + 145, from.y + 155);

        // Far beyond the top and then the right edge: it stops half a button inside the area
        // (y 800 - 40, x 1520 - 60), within its walls.
        Do($"drag SeqBtn_G {moved.x} 1070 60", "frames 30", "drag SeqBtn_G 1910 1070 60", "frames 30");
        var corner = OnScreen(g);
        Assert.InRange(corner.x, 1455f, 1461f);
        Assert.InRange(corner.y, 755f, 761f);
        Assert.True(Box(g).max.x <= Game.Find("RightWall").GetComponent<BoxCollider>().bounds.min.x);
        Assert.True(Box(g).max.z <= Game.Find("TopWall").GetComponent<BoxCollider>().bounds.min.z);

        // Each scroll notch grows or shrinks it by 0.02, never below 0.2.
        Do("scroll SeqBtn_G 1", "scroll SeqBtn_G 1", "scroll SeqBtn_G 1");
        Assert.Equal(1.06f, g.transform.localScale.x, 3);
        Assert.Equal(1.06f * 1.2f, Box(g).size.x, 3);
        for (int i = 0; i < 50; i++) Do("scroll SeqBtn_G -1");
        Assert.Equal(new Vector3(0.2f, 1f, 0.2f), g.transform.localScale);
    }

    [Fact]
    public void KeyUpAndDownMoveEveryButtonsNotesAndRenameItsChord()
    {
        Open();
        Do("click KeyUpButton");
        Assert.Equal("C#4", Text("KeyValueText"));
        Assert.Equal(new[] { "C#", "D#m", "Fm", "F#", "G#", "A#m", "Cdim" }, Chords());
        Assert.Equal(new[] { 70, 73, 77 }, Buttons()[5].notes);

        Do("click KeyDownButton", "click KeyDownButton");
        Assert.Equal("B3", Text("KeyValueText"));
        Assert.Equal(new[] { "B", "C#m", "D#m", "E", "F#", "G#m", "A#dim" }, Chords());
        Assert.Equal(new[] { 59, 63, 66 }, Buttons()[0].notes);
    }

    [Fact]
    public void AScaleBuiltInASharpKeyIsNamedInSharpsSoTransposingRenamesItRight()
    {
        Open();
        Do("click KeyUpButton");
        OpenCreatePanel();
        Do("click ScaleCreateButton", "click ScaleDeleteConfirmOverlay/YesButton", "click CreatePanel/CloseButton", "frames 40");
        Assert.Equal(new[] { "C#", "D#m", "Fm", "F#", "G#", "A#m", "Cdim" }, Chords());

        Do("click KeyUpButton");
        Assert.Equal(new[] { "D", "Em", "F#m", "G", "A", "Bm", "C#dim" }, Chords());
    }

    [Fact]
    public void ASongLoadedFromThePlayListShowsItsInfoGivesItsChordsAndPlaysUnderTheController()
    {
        Open();
        Assert.StartsWith("click: no active, interactable button", Do("click PlayButton"));
        LoadSong(0);

        var shown = Do("show");
        Assert.Contains("KeyValueText: D4", shown);
        Assert.Contains("BPMValueText: 120", shown);
        Assert.Contains("TitleText: ひだまりステップ<size=-20>（サンプル）</size>", shown);
        Assert.Contains("PlayTimeText: 残り小節: 08|01|000", shown);
        // The song's chords on channel 15, in order of first appearance, built in octave 4.
        Assert.Equal(new[] { "D", "Bm", "G", "A7", "D6", "F#m7", "Em7", "A7sus4" }, Chords());
        Assert.Equal(new[] { 69, 73, 76, 79 }, Button("A7").notes);

        Do("click PlayButton");
        Assert.Contains("再生開始: 01_sunny_steps tempo=120", Log);
        Do("frames 130");
        Assert.Equal("Bm", Text("ChordText"));
        var time = Text("PlayTimeText");
        Assert.StartsWith("残り小節: 06|", time);

        Do("click PauseButton", "frames 60");
        Assert.Equal(time, Text("PlayTimeText"));
        Assert.DoesNotContain(During("frames 30"), l => l.StartsWith("MIDI NoteOn"));
        Do("click PlayButton", "frames 30");
        Assert.NotEqual(time, Text("PlayTimeText"));

        Do("click StopButton");
        Assert.Equal("", Text("ChordText"));
        Assert.DoesNotContain(During("frames 30"), l => l.StartsWith("MIDI NoteOn"));
    }

    [Fact]
    public void ASongNotMarkedAsASampleShowsItsPlainTitleAndASlashChordGivesItsRootAndTypeButton()
    {
        ChangeStreamingDb("SampleMusicInfos.sqlite", "update info set is_sample = 0 where id = 1");
        Open();
        LoadSong(0, generateChords: false);
        Assert.Equal("ひだまりステップ", Text("TitleText"));

        // The song's Bm as Bm/A: its button is Bm, built in octave 4, the bass left out.
        Object.FindAnyObjectByType<MidiPlayerTK.MidiFilePlayer>().MPTK_MidiEvents.First(e => e.Info == "Bm").Info = "Bm/A";
        Find<Toggle>("ChordsGenerateToggle").isOn = true;
        Find<ChordSequencerDirector>().OnChordGenerated(true);
        Do("frames 1");
        Assert.Equal(new[] { "D", "Bm", "G", "A7", "D6", "F#m7", "Em7", "A7sus4" }, Chords());
        Assert.Equal(new[] { 71, 74, 78 }, Button("Bm").notes);
    }

    [Fact]
    public void WithChordGenerationOffASongKeepsTheButtonsAndOnlyTakesItsKey()
    {
        Open();
        LoadSong(0, generateChords: false);
        Assert.Equal("D4", Text("KeyValueText"));
        Assert.Equal(CMajor, Chords());
        Assert.Equal(new[] { 60, 64, 67 }, Button("C").notes);

        // The next key step counts from the song's key: D4 → D#4 moves the buttons one semitone.
        Do("click KeyUpButton");
        Assert.Equal("D#4", Text("KeyValueText"));
        Assert.Equal(new[] { 61, 65, 68 }, Button("C").notes);
    }

    [Fact]
    public void AWaltzCountsItsBarsInThreeFollowsItsOwnChordChannelAndMutesItsOwnMelody()
    {
        Open();
        LoadSong(1);
        Assert.Equal("残り小節: 12|01|000", Text("PlayTimeText"));
        Assert.Equal("G4", Text("KeyValueText"));
        Assert.Equal("96", Text("BPMValueText"));

        // Melody (channel 0) off; the chords on channel 1 still play and drive the chord text.
        Do("click MelodyButton");
        var played = During("click PlayButton", "frames 300");
        Assert.DoesNotContain(played, l => l.StartsWith("MIDI NoteOn ch0 "));
        Assert.Contains(played, l => l.StartsWith("MIDI NoteOn ch1 "));
        // Five seconds at 96 BPM: eight beats, the third bar's chord, 28 beats (9 bars 1 beat) left.
        Assert.Equal("C", Text("ChordText"));
        Assert.Equal("残り小節: 09|02|000", Text("PlayTimeText"));
    }

    [Fact]
    public void TheModeButtonSwapsTheModePanelsAndItsIconAndReturnGoesToTheTitle()
    {
        Open();
        Assert.NotNull(Game.Find("SequencerPanel"));
        Assert.Null(Game.Find("MusicPlayPanel"));
        Assert.Null(Game.Find("BPMPanel"));
        Assert.Equal("SequencerModeIcon", Icon("ModeButton"));

        Do("click ModeButton");
        Assert.Null(Game.Find("SequencerPanel"));
        Assert.NotNull(Game.Find("MusicPlayPanel"));
        Assert.NotNull(Game.Find("BPMPanel"));
        Assert.NotNull(Game.Find("MelodyButton"));
        Assert.Equal("MusicPlayModeIcon", Icon("ModeButton"));

        Do("click ModeButton");
        Assert.NotNull(Game.Find("SequencerPanel"));
        Assert.Null(Game.Find("MusicPlayPanel"));
        Assert.Equal("SequencerModeIcon", Icon("ModeButton"));

        Do("key shift R", "frames 60", "click Return/YesButton", "frames 100");
        Assert.Equal("TitleScene", Scene);
    }
}
