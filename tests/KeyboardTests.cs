/*
 * Plays the keyboard scene the way a player reaches it and checks what it sends to the synthesizer
 * and shows on screen. OpenSong starts at the title, picks keyboard mode and a song, then waits
 * for the playback-start log line. The tests then read MIDI log lines (note-on and note-off with
 * channel, note and velocity, and patch changes), UI texts, lamp images and properties of the
 * MidiPlayerTK players. During isolates the log lines written by a command, so a key press is
 * judged without the song's earlier notes. Palette key names put note 60 at C5.
 */
using System.IO;
using System.Linq;
using KeyboardPlay;
using MidiPlayerTK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The keyboard play scene, reached as the player does: title → keyboard mode → a song. The song's
/// melody is channel 3 (0-based) of the file player; the palette and keyboard sound on the stream
/// channel 15 at velocity 100 (the song's own channel-15 chord notes are at velocity 90 and below
/// note 48).
/// </summary>
public class KeyboardTests : GameTest
{
    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>Opens song item N of the list in keyboard mode, and runs until the sound font has loaded and the song plays.</summary>
    private void OpenSong(int item = 0)
    {
        Start();
        Do("click KeyboardPlayButton", "frames 125", $"click MusicItem{item}");
        // The loop stops as soon as the playback-start line is logged, and gives up after 120
        // frames.
        for (int i = 0; i < 120 && LogCount("再生開始") == 0; i++) Do("frames 1");
        Assert.Equal("KeyboardPlayScene", Scene);
    }

    private static bool Lit(string key) => Game.Find($"NotePalette/{key}/Lamp").GetComponent<Image>().enabled;

    private static string Text(string name) => Game.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;

    /// <summary>The log lines written while the commands ran.</summary>
    private string[] During(params string[] commands)
    {
        // Records the log length first, so Skip returns only the lines added by these commands.
        int from = Log.Count;
        Do(commands);
        return Log.Skip(from).ToArray();
    }

    [Fact]
    public void FollowingASongLightsMelodyKeysShowsChordsAndCountsBarsDown()
    {
        OpenSong();
        Assert.Contains("MIDI PatchChange ch15 patch0", Log);
        Assert.Contains("再生開始: 01_sunny_steps tempo=120", Log);
        Assert.Contains("TitleText: ひだまりステップ", Do("show"));

        // The melody's first notes 69, 66, shifted an octave down to the palette's middle (the
        // melody lies around C6): each lights its key's lamp, which goes out at its note-off.
        Do("frames 1");
        Assert.Contains("MIDI NoteOn ch3 note69 vel100", Log);
        Assert.True(Lit("A4"));
        Assert.False(Lit("F#4"));
        while (LogCount("MIDI NoteOn ch3 note66") == 0) Do("frames 1");
        Assert.False(Lit("A4"));
        Assert.True(Lit("F#4"));

        // Chord D in D major: scale and chord keys play, C does not.
        Assert.Equal("D", Text("ChordText"));
        // D5 plays note 62 at velocity 100 on channel 15. D is in both the D major scale and the D
        // chord.
        Assert.Contains("MIDI NoteOn ch15 note62 vel100", During("enter NotePalette/D5", "exit NotePalette/D5"));
        Assert.DoesNotContain(During("enter NotePalette/C5", "exit NotePalette/C5"), l => l.StartsWith("MIDI NoteOn ch15"));

        // The remaining bars|beat|tick: one bar (two seconds at 120 BPM) later, a bar less.
        var bars = Text("PlayTimeText");
        // The counter's format is two-digit bars, two-digit beats and three-digit ticks, starting
        // at bar 07 here.
        Assert.Matches(@"^残り小節: 07\|\d\d\|\d{3}$", bars);
        Do("frames 120");
        Assert.Equal("Bm", Text("ChordText"));
        // After 120 frames only the bar field has changed, from 07 to 06; beat and tick read the
        // same.
        Assert.Equal(bars.Replace("07|", "06|"), Text("PlayTimeText"));
        // Under Bm, F stays unplayable, and B5 plays note 71.
        Assert.DoesNotContain(During("enter NotePalette/F5", "exit NotePalette/F5"), l => l.StartsWith("MIDI NoteOn ch15"));
        Assert.Contains("MIDI NoteOn ch15 note71 vel100", During("enter NotePalette/B5", "exit NotePalette/B5"));

        // Stop ends the song and clears the chord.
        Do("click StopButton");
        Assert.Equal("", Text("ChordText"));
        // After Stop, no further melody note-ons are logged.
        Assert.DoesNotContain(During("frames 120"), l => l.StartsWith("MIDI NoteOn ch3 "));
    }

    [Fact]
    public void NaviLampSwitchedOffKeepsTheMelodyLampsDarkUntilSwitchedOnAgain()
    {
        OpenSong();
        Do("frames 1");
        Assert.True(Lit("A4"));

        // Every lamp is gathered, inactive ones included, so the check below covers the whole
        // palette.
        var lamps = Engine.FindAll<Image>(true).Where(i => i.name == "Lamp").ToArray();
        Do("click NaviLampButton");
        Assert.False(Lit("A4"));
        for (int i = 0; i < 240; i++)
        {
            Do("frames 1");
            // Every one of 240 frames is checked, so no melody note may light any lamp while the
            // navigation is off.
            Assert.DoesNotContain(lamps, l => l.enabled);
        }

        Do("click NaviLampButton");
        // After switching back on, the loop waits up to 240 frames for the next melody note to
        // light a lamp.
        for (int i = 0; i < 240 && !lamps.Any(l => l.enabled); i++) Do("frames 1");
        Assert.Contains(lamps, l => l.enabled);
    }

    [Fact]
    public void AChordOutsideTheScaleMakesItsKeysPlayableUntilTheNextChord()
    {
        // 03_evening_bell in F major: A#m6 (A# C# F G) brings C#; Csus4 takes it away.
        OpenSong(2);
        Assert.Contains("再生開始: 03_evening_bell tempo=100", Log);
        Assert.DoesNotContain(During("enter NotePalette/C#5", "exit NotePalette/C#5"), l => l.StartsWith("MIDI NoteOn ch15"));
        // The loop waits up to 900 frames for the song to reach the chord.
        for (int i = 0; i < 900 && Text("ChordText") != "A#m6"; i++) Do("frames 1");
        Assert.Equal("A#m6", Text("ChordText"));
        // While A#m6 is current, C#5 plays note 61.
        Assert.Contains("MIDI NoteOn ch15 note61 vel100", During("enter NotePalette/C#5", "exit NotePalette/C#5"));
        for (int i = 0; i < 300 && Text("ChordText") != "Csus4"; i++) Do("frames 1");
        Assert.Equal("Csus4", Text("ChordText"));
        Assert.DoesNotContain(During("enter NotePalette/C#5", "exit NotePalette/C#5"), l => l.StartsWith("MIDI NoteOn ch15"));
    }

    [Fact]
    public void AFlatChordMakesItsSharpSpelledKeysPlayableAndASlashChordItsOwnKeys()
    {
        // Song 1 is in D major, without A# or C; Bb brings A#, C/E brings C.
        OpenSong();
        // Stopping the song keeps its own chord changes from overriding the chords raised below.
        Do("click StopButton");
        // Raising the event directly sets the chord as the file would. The flat-spelled Bb makes
        // the sharp-named A#4, note 58, playable.
        Compose.Event<ScriptableEvent.GameEventWithString>("FileChordChange").Raise("Bb");
        Assert.Contains("MIDI NoteOn ch15 note58 vel100", During("enter NotePalette/A#4", "exit NotePalette/A#4"));
        Compose.Event<ScriptableEvent.GameEventWithString>("FileChordChange").Raise("C/E");
        Assert.Contains("MIDI NoteOn ch15 note60 vel100", During("enter NotePalette/C5", "exit NotePalette/C5"));
    }

    [Fact]
    public void PaletteKeysPlayOnEnterAndDownAndStopOnExitAndUpButClickOnlyIgnoresEnter()
    {
        OpenSong();
        // One note a key: the key's triggers are set once.
        Assert.Equal(new[] { "MIDI NoteOn ch15 note62 vel100" }, During("enter NotePalette/D5").Where(l => l.Contains("ch15 note62")));
        Assert.Equal(new[] { "MIDI NoteOff ch15 note62" }, During("exit NotePalette/D5").Where(l => l.Contains("ch15 note62")));
        Assert.Contains("MIDI NoteOn ch15 note64 vel100", During("down NotePalette/E5"));
        Assert.Contains("MIDI NoteOff ch15 note64", During("up NotePalette/E5"));

        Do("click ClickOnlyButton");
        // Click-only mode ignores enter and exit, but pointer down and up still play and stop the
        // note.
        Assert.True(Find<Items>().isClickOnlyPlayable);
        Assert.DoesNotContain(During("enter NotePalette/D5", "exit NotePalette/D5"), l => l.StartsWith("MIDI NoteOn ch15"));
        Assert.Contains("MIDI NoteOn ch15 note62 vel100", During("down NotePalette/D5"));
        Assert.Contains("MIDI NoteOff ch15 note62", During("up NotePalette/D5"));
    }

    [Fact]
    public void KeyboardC5PlaysNote60UntilReleased()
    {
        OpenSong();
        Assert.Equal("C5", Game.Find("Keyboard/C5/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Contains("MIDI NoteOn ch15 note60 vel100", During("down Keyboard/C5"));
        Assert.Contains("MIDI NoteOff ch15 note60", During("up Keyboard/C5"));

        // Back to the list and into the song again: a press still plays once.
        Do("key shift R", "frames 60", "click ReturnCanvas/YesButton", "frames 125", "click MusicItem0", "frames 125");
        Assert.Equal("KeyboardPlayScene", Scene);
        // After re-entering the scene, one press still gives exactly one note-on.
        Assert.Single(During("down Keyboard/C5", "up Keyboard/C5"), l => l == "MIDI NoteOn ch15 note60 vel100");
    }

    [Fact]
    public void MelodyButtonMutesTheMelodyChannelSustainSetsReleaseAndPanicClearsSound()
    {
        OpenSong();
        Do("click MelodyButton");
        var muted = During("frames 240");
        Assert.DoesNotContain(muted, l => l.StartsWith("MIDI NoteOn ch3 "));
        // Channel 4 keeps sounding while channel 3 is silent, so only the melody channel is muted.
        Assert.Contains(muted, l => l.StartsWith("MIDI NoteOn ch4 "));
        Do("click MelodyButton");
        Assert.Contains(During("frames 120"), l => l.StartsWith("MIDI NoteOn ch3 "));

        var synth = Find<MidiStreamPlayer>();
        // The release modifier is 1 by default. Sustain sets it to 10, and a second press sets it
        // back to 1.
        Assert.Equal(1f, synth.MPTK_ReleaseTimeMod);
        Do("click SustainButton");
        Assert.Equal(10f, synth.MPTK_ReleaseTimeMod);
        Do("click SustainButton");
        Assert.Equal(1f, synth.MPTK_ReleaseTimeMod);

        Do("down NotePalette/D5");
        // The note held on D5 is released by Panic.
        Assert.Contains("MIDI NoteOff ch15 note62", During("click PanicButton"));
    }

    [Fact]
    public void KeyboardAndMidiMixerButtonsSlideTheirPanels()
    {
        OpenSong();
        var keyboard = (RectTransform)Find<KeyboardPlay.Keyboard>().transform;
        var mixer = (RectTransform)Find<GameObject>("MidiMixerPanel").transform;
        Do("frames 60");
        // After the opening 60 frames the keyboard is up at y −400 and the mixer panel is hidden
        // at x −1200.
        Assert.Equal(-400f, keyboard.anchoredPosition.y, 3);
        Assert.False(mixer.gameObject.activeSelf);
        Assert.Equal(-1200f, mixer.anchoredPosition.x, 3);

        // 61 frames let each slide finish before the position and active state are read. Hidden,
        // the keyboard sits at −560 and is inactive.
        Do("click KeyboardButton", "frames 61");
        Assert.False(keyboard.gameObject.activeSelf);
        Assert.Equal(-560f, keyboard.anchoredPosition.y, 3);
        Do("click KeyboardButton", "frames 61");
        Assert.True(keyboard.gameObject.activeSelf);
        Assert.Equal(-400f, keyboard.anchoredPosition.y, 3);

        Do("click MidiMixerButton", "frames 61");
        Assert.True(mixer.gameObject.activeSelf);
        // Shown, the mixer panel sits at x −480 and holds the keyboard volume slider.
        Assert.Equal(-480f, mixer.anchoredPosition.x, 3);
        Assert.NotNull(Game.Find("MidiMixerPanel/KeyboardVolumeSlider"));
        Do("click MidiMixerButton", "frames 61");
        Assert.False(mixer.gameObject.activeSelf);
        Assert.Equal(-1200f, mixer.anchoredPosition.x, 3);
    }

    [Fact]
    public void OctaveShiftStaysWithinThreeAndMovesThePaletteAndBpmButtonsSetTheTempo()
    {
        OpenSong();
        var transpose = Find<Transpose>();
        Do("click KeyUpButton");
        Assert.Equal(1, transpose.deltaKey);
        Assert.Equal("+1", Text("OctaveValueText"));
        // deltaKey counts octaves. At +1, D5 plays 74, which is 62 + 12.
        Assert.Contains("MIDI NoteOn ch15 note74 vel100", During("enter NotePalette/D5", "exit NotePalette/D5"));
        Do("click KeyDownButton", "click KeyDownButton");
        Assert.Equal("-1", Text("OctaveValueText"));
        Do("click KeyUpButton");
        Assert.Equal("±0", Text("OctaveValueText"));
        for (int i = 0; i < 4; i++) Do("click KeyUpButton");
        // From −1, one up gives 0 and four more reach 3, so the extra click is ignored at the top.
        Assert.Equal(3, transpose.deltaKey);
        Assert.Equal("+3", Text("OctaveValueText"));
        for (int i = 0; i < 7; i++) Do("click KeyDownButton");
        // Seven clicks down from 3 stop at −3, so the shift stays within ±3.
        Assert.Equal(-3, transpose.deltaKey);
        Assert.Equal("-3", Text("OctaveValueText"));

        Assert.Equal("120", Text("BPMValueText"));
        Do("click BPMUpButton");
        Assert.Equal("121", Text("BPMValueText"));
        // Each BPM button steps the tempo by 1, both in the text and in the file player's tempo.
        Assert.Equal(121, Find<MidiFilePlayer>().MPTK_Tempo);
        Do("click BPMDownButton", "click BPMDownButton");
        Assert.Equal("119", Text("BPMValueText"));
        Assert.Equal(119, Find<MidiFilePlayer>().MPTK_Tempo);
    }

    [Fact]
    public void APatchButtonSendsItsPatchAndIsTheOnlyOneMarked()
    {
        OpenSong();
        // Nylon Guitar sends patch 24 on channel 15.
        Assert.Contains("MIDI PatchChange ch15 patch24", During("click Nylon Guitar"));
        // Marking is an enabled Image on a child of PatchButtons. Only the pressed button has one.
        var marked = Find<PatchButtons>().transform.Cast<Transform>().Where(t => t.GetComponent<Image>().enabled).Select(t => t.name);
        Assert.Equal(new[] { "Nylon Guitar" }, marked);
        Assert.Contains("MIDI NoteOn ch15 note62 vel100", During("enter NotePalette/D5"));
    }

    [Fact]
    public void ShiftPTakesAScreenshotNamedAfterTheSceneAndReturnGoesBackToTheSongList()
    {
        OpenSong();
        // Screenshots go to MY_DATA/Screenshots, one level above the data path.
        var dir = Path.GetFullPath(Path.Combine(Application.dataPath, "..", "MY_DATA", "Screenshots"));
        // Files already in the folder are noted first, so only the new screenshot is counted.
        var before = Directory.Exists(dir) ? Directory.GetFiles(dir).ToHashSet() : new System.Collections.Generic.HashSet<string>();
        Do("key shift P", "frames 2");
        var made = Directory.GetFiles(dir).Where(f => !before.Contains(f)).ToArray();
        try
        {
            var file = Assert.Single(made);
            // The name is the scene name, an underscore, 14 digits and .png.
            Assert.Matches(@"^KeyboardPlayScene_\d{14}\.png$", Path.GetFileName(file));
        }
        finally
        {
            // New files are deleted even when the checks above fail.
            foreach (var f in made) File.Delete(f);
        }

        Do("key shift R", "frames 60", "click ReturnCanvas/YesButton", "frames 125");
        Assert.Equal("MusicSelectScene", Scene);
        Assert.Contains("MusicItem0", Game.ActiveObjects().Select(g => g.name));
        // The list comes back with its items and shows keyboard play as its mode.
        Assert.Contains("ModeText: キーボードプレイ", Do("show"));
    }
}
