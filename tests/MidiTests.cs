using System.Collections.Generic;
using System.IO;
using System.Linq;
using MidiPlayerTK;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

/// <summary>
/// MIDI playback through the managers as a play scene composes them (SceneCompositions.PlayBase:
/// MidiFileManager with its players and events, MidiStreamManager, SoundFontManager), in a small
/// scene of their own with listeners on the shared events. The songs: 01_sunny_steps (D, 120 BPM,
/// 4/4, 8 bars, 480 ticks a quarter so 16 ticks a frame; melody channel 3 from note 62 to 74,
/// chord channel 15 with a text meta naming each chord), 02_little_waltz (G, 96 BPM, 3/4, 12 bars,
/// melody channel 0 from 57 to 67, chords on channel 1 named by markers), 03_evening_bell (F,
/// 100 BPM, melody channel 2, chords on 15).
/// </summary>
public class MidiTests : GameTest
{
    private const string SceneName = "MidiTestScene";
    private SceneCompositions.PlayParts p;
    private readonly List<int> noteOns = new List<int>();
    private readonly List<int> noteOffs = new List<int>();
    private readonly List<(string chord, long tick)> chords = new List<(string, long)>();
    private int finishes, soundFontLoads;

    private static readonly string[] SunnyChords = { "D", "Bm", "G", "A7", "D6", "F#m7", "Em7", "A7sus4" };

    /// <summary>Builds the play scene's MIDI parts with listeners on their events, and runs their Start.</summary>
    private MidiFileManager Open(bool withExternalPlayer = false)
    {
        Engine.Scenes[SceneName] = () =>
        {
            p = SceneCompositions.PlayBase(withExternalPlayer);
            var listener = new GameObject("Listener");
            listener.Listen(Compose.Event<GameEventWithInt>("FileNoteOn"), noteOns.Add);
            listener.Listen(Compose.Event<GameEventWithInt>("FileNoteOff"), noteOffs.Add);
            listener.Listen(Compose.Event<GameEventWithString>("FileChordChange"), c => chords.Add((c, p.midiFilePlayer.MPTK_TickCurrent)));
            listener.Listen(Compose.Event("MidiExternalFinish"), () => finishes++);
            listener.Listen(Compose.Event("SoundFontLoad"), () => soundFontLoads++);
        };
        Start(SceneName);
        Do("frames 1");
        return p.midiFileManager;
    }

    /// <summary>Loads the internal song and plays it; its first frame starts it at tick 0.</summary>
    private MidiFileManager PlaySong(int index, int melodyChannel)
    {
        var manager = Open();
        manager.SetMelodyChannel(melodyChannel);
        manager.LoadMidiFile(index);
        manager.Play();
        Do("frames 1");
        return manager;
    }

    /// <summary>The log lines written while the commands ran.</summary>
    private string[] During(params string[] commands)
    {
        int from = Log.Count;
        Do(commands);
        return Log.Skip(from).ToArray();
    }

    private static bool Sounds(string[] lines, int channel) => lines.Any(l => l.StartsWith($"MIDI NoteOn ch{channel} "));

    public override void Dispose()
    {
        Engine.Scenes.Remove(SceneName);
        base.Dispose();
    }

    [Fact]
    public void ASongFromTheListRaisesItsMelodyNotesAndItsChordsAheadAndEnds()
    {
        var manager = PlaySong(0, 3);
        var ends = new List<(string, EventEndMidiEnum)>();
        p.midiFilePlayer.OnEventEndPlayMidi.AddListener((name, reason) => ends.Add((name, reason)));
        Assert.Contains("再生開始: 01_sunny_steps tempo=120", Log);
        Assert.Contains("MIDI NoteOn ch3 note69 vel100", Log);
        Assert.Contains("MIDI NoteOn ch15 note38 vel90", Log);

        for (int i = 0; i < 1000 && manager.GetIsPlaying(); i++) Do("frames 1");

        // The melody channel's 27 notes, on and off, and none of the bass or accompaniment.
        Assert.Equal(new[] { 69, 66, 69, 74, 71 }, noteOns.Take(5));
        Assert.Equal(27, noteOns.Count);
        Assert.All(noteOns, n => Assert.InRange(n, 62, 74));
        Assert.Equal(noteOns, noteOffs);

        // Each chord in order, raised 0.12 s (115 ticks at 120 BPM) ahead of its tick: within the
        // frame (16 ticks) that reaches it. The first is raised as the song starts.
        Assert.Equal(SunnyChords.Append("D"), chords.Select(c => c.chord));
        long[] chordTicks = { 0, 1920, 3840, 5760, 7680, 9600, 11520, 12480, 13440 };
        Assert.Equal(0, chords[0].tick);
        for (int i = 1; i < chordTicks.Length; i++) Assert.InRange(chordTicks[i] - chords[i].tick, 100, 115);

        // At the end (16 s) the player tells it ended by itself; the manager passes that on.
        Assert.Equal(new[] { ("01_sunny_steps", EventEndMidiEnum.MidiEnd) }, ends);
        Assert.Equal(1, finishes);
        Assert.InRange(Time.frameCount, 960, 965);
    }

    [Fact]
    public void RemainingBarsCountDownFromTheSongsLength()
    {
        var manager = Open();
        Assert.Equal("残り小節: --|--|---", manager.GetRemainingBarBeatTickString(4, 4));
        Assert.Equal("残り小節: --|--", manager.GetRemainingBarBeatTickString(4, 4, true, false));

        manager.LoadMidiFile(0);
        Assert.Equal("残り小節: 08|01|000", manager.GetRemainingBarBeatTickString(4, 4));
        manager.Play();
        Do("frames 2");
        // 16 ticks played of 15360: 7 bars, the 4th beat and 464 ticks left.
        Assert.Equal("残り小節: 07|04|464", manager.GetRemainingBarBeatTickString(4, 4));
        Do("frames 60");
        Assert.Equal("残り小節: 07|02|464", manager.GetRemainingBarBeatTickString(4, 4));
        Assert.Equal("残り小節: 07|01", manager.GetRemainingBarBeatTickString(4, 4, false, false));

        // The waltz: 12 bars of 3/4.
        manager.LoadMidiFile(1);
        manager.Stop();
        Assert.Equal("残り小節: 12|01|000", manager.GetRemainingBarBeatTickString(3, 4));
    }

    [Fact]
    public void TempoPauseStopAndMuteRuleThePlaying()
    {
        var manager = PlaySong(0, 3);
        long Tick() => p.midiFilePlayer.MPTK_TickCurrent;

        long from = Tick();
        Do("frames 30");
        long at120 = Tick() - from;
        Assert.Equal(480, at120);
        manager.ChangeTempo(240);
        from = Tick();
        Do("frames 30");
        Assert.Equal(240, manager.GetTempo());
        Assert.Equal(2 * at120, Tick() - from);
        manager.ChangeTempo(120);

        // Paused, the song holds and sounds nothing; Play resumes where it was.
        manager.Pause();
        Assert.True(manager.GetIsPaused());
        from = Tick();
        int ons = noteOns.Count;
        Assert.DoesNotContain(During("frames 120"), l => l.StartsWith("MIDI NoteOn"));
        Assert.Equal(from, Tick());
        Assert.Equal(ons, noteOns.Count);
        manager.Play();
        Assert.Contains(During("frames 40"), l => l.StartsWith("MIDI NoteOn"));
        Assert.True(Tick() > from);

        // A muted channel sounds nothing, but its notes are still raised (the melody is followed
        // while the player plays it).
        manager.SetMidiChannelEnabled(3, false);
        ons = noteOns.Count;
        var muted = During("frames 240");
        Assert.False(Sounds(muted, 3));
        Assert.True(Sounds(muted, 15));
        Assert.True(noteOns.Count > ons);
        manager.SetMidiChannelEnabled(3, true);
        Assert.True(Sounds(During("frames 60"), 3));

        // Stopped, it goes back to the start and plays no more, and no finish is raised.
        manager.Stop();
        Assert.False(manager.GetIsPlaying());
        ons = noteOns.Count;
        Assert.DoesNotContain(During("frames 60"), l => l.StartsWith("MIDI NoteOn"));
        Assert.Equal(ons, noteOns.Count);
        Assert.Equal(0, Tick());
        Assert.Equal(0, finishes);
    }

    [Fact]
    public void SongFactsListChordsInOrderAndTheMelodysOctaveShift()
    {
        var manager = Open();
        manager.LoadMidiFile(0);
        Assert.Equal(SunnyChords, manager.GetDistinctChords(15));
        // Melody 62..74 (centre 68) against the palette's C5 (60): an octave up.
        Assert.Equal(12, manager.GetDiffFromCenter(3, 60));

        manager.LoadMidiFile(1);
        Assert.Equal(new[] { "G", "Em", "C", "D7", "Em7", "Am", "D7sus4", "C#dim" }, manager.GetDistinctChords(1));
        // Melody 57..67 (centre 62): level with 60, the nearest octave to 84 is two down.
        Assert.Equal(0, manager.GetDiffFromCenter(0, 60));
        Assert.Equal(-24, manager.GetDiffFromCenter(0, 84));
    }

    [Fact]
    public void AChordStruckAsSeveralNotesIsRaisedOnce()
    {
        // The sunny song's channel 4 strikes each named chord as four notes on its tick.
        var manager = Open();
        manager.SetChordChannel(4);
        manager.LoadMidiFile(0);
        manager.Play();
        Do("frames 300");
        Assert.Equal(SunnyChords.Take(3), chords.Select(c => c.chord));
    }

    [Fact]
    public void ExternalFolderCachesNamedFilesAndPlaysOneToItsEnd()
    {
        var manager = Open(withExternalPlayer: true);
        manager.SetSourceMode(MidiFileManager.MidiSourceMode.ExternalFolder);
        manager.SetFileNames(new[] { "pop_main", "missing", "POP_FILL_1.mid", "03_evening_bell" });
        Assert.Contains("External MIDI not found: missing", Log);
        Assert.Equal(new[] { "pop_main", "pop_fill_1", "03_evening_bell" }, manager.GetMidiNames());
        Assert.Contains("External MIDI cache completed. count=3", Log);

        manager.LoadMidiFile("03_evening_bell");
        Assert.Equal(2, manager.GetCurrentMidiIndex());
        manager.LoadMidiFile("rock_main");
        Assert.Contains("Invalid external MIDI index: -1", Log);
        Assert.Equal(2, manager.GetCurrentMidiIndex());

        // The one-bar fill (100 BPM, 2.4 s) plays through the external player, drums on channel 9.
        manager.LoadMidiFile("pop_fill_1");
        Assert.Equal("pop_fill_1", manager.GetCurrentMidiName());
        Assert.Equal(2.4, manager.GetDuration(), 3);
        manager.Play();
        var lines = During("frames 2");
        Assert.Contains("MIDI NoteOn ch9 note36 vel110", lines);
        Assert.True(p.midiExternalPlayer.MPTK_IsPlaying);
        Assert.False(p.midiFilePlayer.MPTK_IsPlaying);
        Assert.Equal("残り小節: 00|04|467", manager.GetRemainingBarBeatTickString(4, 4));

        for (int i = 0; i < 200 && manager.GetIsPlaying(); i++) Do("frames 1");
        Assert.False(manager.GetIsPlaying());
        Assert.Equal(1, finishes);
        Assert.Equal(13, LogCount("MIDI NoteOn ch9 "));
    }

    [Fact]
    public void LiveNotesChordsAndPatchesReachTheStreamPlayer()
    {
        Open();
        var stream = p.midiStreamManager;
        Assert.Equal(new[] { "MIDI PatchChange ch15 patch24" }, Sent(() => stream.SetPatch(24, 15)));
        Assert.Equal(new[] { "MIDI NoteOn ch15 note60 vel100" }, Sent(() => stream.PlayNote(60)));
        Assert.Equal(new[] { "MIDI NoteOff ch15 note60" }, Sent(stream.StopNote));

        // A new chord stops the sounding one first.
        Assert.Equal(new[] { "MIDI NoteOn ch0 note60 vel90", "MIDI NoteOn ch0 note64 vel90", "MIDI NoteOn ch0 note67 vel90" },
            Sent(() => stream.PlayChord(new[] { 60, 64, 67 }, 0, velocity: 90)));
        Assert.Equal(new[] { "MIDI NoteOff ch0 note60", "MIDI NoteOff ch0 note64", "MIDI NoteOff ch0 note67",
            "MIDI NoteOn ch0 note62 vel100", "MIDI NoteOn ch0 note65 vel100", "MIDI NoteOn ch0 note69 vel100" },
            Sent(() => stream.PlayChord(new[] { 62, 65, 69 }, 0)));
        Assert.Equal(new[] { "MIDI NoteOff ch0 note62", "MIDI NoteOff ch0 note65", "MIDI NoteOff ch0 note69" }, Sent(stream.StopChord));

        // Clearing releases everything sounding.
        stream.PlayNote(72);
        stream.PlayChord(new[] { 48, 52 }, 1);
        Assert.Equal(new[] { "MIDI NoteOff ch15 note72", "MIDI NoteOff ch1 note48", "MIDI NoteOff ch1 note52" }, Sent(stream.ClearAllSound));

        // A delay and a length in milliseconds: sounded 0.1 s later, released 0.5 s after that.
        stream.PlayNote(76, 15, duration: 500, velocity: 80, delay: 100);
        Assert.DoesNotContain("MIDI NoteOn ch15 note76 vel80", During("frames 5"));
        Assert.Contains("MIDI NoteOn ch15 note76 vel80", During("frames 2"));
        Assert.DoesNotContain("MIDI NoteOff ch15 note76", During("frames 28"));
        Assert.Contains("MIDI NoteOff ch15 note76", During("frames 2"));

        stream.SetSustainTime(2.5f);
        Assert.Equal(2.5f, p.midiStreamPlayer.MPTK_ReleaseTimeMod);
    }

    /// <summary>The MIDI lines logged while the action ran.</summary>
    private string[] Sent(System.Action action)
    {
        int from = Log.Count;
        action();
        return Log.Skip(from).Where(l => l.StartsWith("MIDI ")).ToArray();
    }

    [Fact]
    public void SoundFontLoadsOnALaterFrameAndRaisesItsEvent()
    {
        Open();
        p.soundFontManager.Init(1);
        Assert.False(p.soundFontManager.GetIsSoundFontLoaded());
        Assert.Equal(0, soundFontLoads);
        Do("frames 1");
        Assert.True(p.soundFontManager.GetIsSoundFontLoaded());
        Assert.Equal(1, soundFontLoads);
        Assert.Contains("End loading SF 'MuseScore_General', MPTK is ready to play", Log);
        Assert.Contains("   Presets Loaded: 128", Log);
    }

    /// <summary>The older file manager (nothing in the program uses it): a song's melody notes and chords ahead of their tick.</summary>
    [Fact]
    public void OlderFileManagerPlaysASongWithItsNotesAndChords()
    {
        MidiFileManagerBack back = null;
        MidiFilePlayer player = null;
        Engine.Scenes[SceneName] = () =>
        {
            player = new GameObject("MidiFilePlayer").AddComponent<MidiFilePlayer>();
            player.MPTK_PlayOnStart = false;
            back = new GameObject("MidiFileManagerBack").AddComponent<MidiFileManagerBack>()
                .Set("midiFilePlayer", player)
                .Set("fileNoteOn", Compose.Event<GameEventWithInt>("FileNoteOn"))
                .Set("fileNoteOff", Compose.Event<GameEventWithInt>("FileNoteOff"))
                .Set("fileChordChange", Compose.Event<GameEventWithString>("FileChordChange"));
            var listener = new GameObject("Listener");
            listener.Listen(Compose.Event<GameEventWithInt>("FileNoteOn"), noteOns.Add);
            listener.Listen(Compose.Event<GameEventWithString>("FileChordChange"), c => chords.Add((c, player.MPTK_TickCurrent)));
        };
        Start(SceneName);
        Do("frames 1");
        back.SetMelodyChannel(2);
        back.LoadMidiFile(2);
        Assert.Equal(12, back.GetDiffFromCenter(2, 60));
        // Melody 65..77 (centre 71), 9 below 80: an octave down.
        Assert.Equal(-12, back.GetDiffFromCenter(2, 80));
        Assert.Equal(new[] { "F", "Dm", "Gm7", "C7", "F6", "A#m6", "Csus4" }, back.GetDistinctChords(15));
        back.Play();
        // Two bars at 100 BPM (13.33 ticks a frame): the chord of bar 3 comes 0.12 s (96 ticks) early.
        Do("frames 300");
        Assert.Contains("🎵 再生開始: 03_evening_bell", Log);
        Assert.Equal(new[] { 72, 69, 65, 74, 72, 69 }, noteOns.Take(6));
        Assert.Equal(new[] { "F", "Dm", "Gm7" }, chords.Select(c => c.chord));
        Assert.InRange(3840 - chords[2].tick, 83, 96);
        Assert.Equal("残り小節: 05|04|334", back.GetRemainingBarBeatTickString(4, 4));

        back.Stop();
        Assert.False(back.GetIsPlaying());

        // Channel 3 strikes each chord as four notes: each is raised once.
        chords.Clear();
        back.SetChordChannel(3);
        back.Play();
        Do("frames 300");
        Assert.Equal(new[] { "F", "Dm", "Gm7" }, chords.Select(c => c.chord));
    }

    /// <summary>The older external manager (nothing in the program uses it): a file by path, its notes and chords at their tick.</summary>
    [Fact]
    public void OlderExternalManagerPlaysAFileByPath()
    {
        MidiExternalManagerBack back = null;
        Engine.Scenes[SceneName] = () =>
        {
            var player = new GameObject("MidiExternalPlayer").AddComponent<MidiExternalPlayer>();
            player.MPTK_PlayOnStart = false;
            back = new GameObject("MidiExternalManagerBack").AddComponent<MidiExternalManagerBack>()
                .Set("midiExternalPlayer", player)
                .Set("externalNoteOn", Compose.Event<GameEventWithInt>("FileNoteOn"))
                .Set("externalNoteOff", Compose.Event<GameEventWithInt>("FileNoteOff"))
                .Set("externalChordChange", Compose.Event<GameEventWithString>("FileChordChange"));
            var listener = new GameObject("Listener");
            listener.Listen(Compose.Event<GameEventWithInt>("FileNoteOn"), noteOns.Add);
            listener.Listen(Compose.Event<GameEventWithString>("FileChordChange"), c => chords.Add((c, player.MPTK_TickCurrent)));
        };
        Start(SceneName);
        Do("frames 1");
        back.LoadMidi(Path.Combine(Application.streamingAssetsPath, "Midis", "missing.mid"));
        Assert.Contains(Log, l => l.StartsWith("MIDI ファイルが存在しません: "));

        back.SetMelodyChannel(2);
        back.SetChordChannel(15);
        back.LoadMidi(Path.Combine(Application.streamingAssetsPath, "Midis", "03_evening_bell.mid"));
        Assert.Equal(12, back.GetDiffFromCenter(2, 60));
        Assert.Equal(-12, back.GetDiffFromCenter(2, 80));
        back.Play();
        Do("frames 160");
        Assert.Contains("🎵 再生開始: file://" + Path.Combine(Application.streamingAssetsPath, "Midis", "03_evening_bell.mid"), Log);
        Assert.Equal(new[] { 72, 69, 65, 74 }, noteOns.Take(4));
        // Chords come as their tick is reached; the chord channel is muted.
        Assert.Equal(new[] { ("F", 0L) }, chords.Take(1));
        Assert.Equal("Dm", chords[1].chord);
        Assert.InRange(chords[1].tick, 1920, 1934);
        Assert.Equal(0, LogCount("MIDI NoteOn ch15 "));
        Assert.True(LogCount("MIDI NoteOn ch2 ") > 0);

        // Channel 3 strikes each chord as four notes: the next, Gm7, is raised once.
        int count = chords.Count;
        back.SetChordChannel(3);
        Do("frames 160");
        Assert.Equal(new[] { "Gm7" }, chords.Skip(count).Select(c => c.chord));
    }
}
