/*
 * Loads MIDI files, plays them through the MPTK players and turns their notes and chord text into
 * game events. Two source modes exist. InternalDatabase plays the MPTK database through
 * midiFilePlayer and reads its events live. ExternalFolder loads each file once at reload time to
 * cache its bytes, events and chord triggers, then plays the cached bytes through
 * midiExternalPlayer. Every frame, Update walks a tick-sorted chord table and raises each chord a
 * short look-ahead before it sounds, while melody note-ons and note-offs are forwarded as they are
 * played.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MidiPlayerTK;
using ScriptableEvent;
using UnityEngine;

public class MidiFileManager : MonoBehaviour
{
    public enum MidiSourceMode
    {
        InternalDatabase,
        ExternalFolder
    }

    [Header("MPTK Players")]
    [SerializeField] private MidiFilePlayer midiFilePlayer;
    [SerializeField] private MidiExternalPlayer midiExternalPlayer;

    [Header("Source")]
    [SerializeField] private MidiSourceMode sourceMode = MidiSourceMode.InternalDatabase;
    /// <summary>
    /// An empty or whitespace-only path falls back to StreamingAssets/Midis in
    /// GetResolvedMidiFolderPath.
    /// </summary>
    [Tooltip("外部MIDIフォルダ。空なら StreamingAssets/Midis")]
    [SerializeField] private string midiFolderPath = "";
    [Tooltip("ExternalFolder時のみ使用。DBから取得したMIDI名順。拡張子あり/なし両対応")]
    [SerializeField] private string[] fileNames;
    [SerializeField] private bool includeSubFolders = false;
    [SerializeField] private bool loadOnStart = true;

    [Header("Events")]
    [SerializeField] private GameEventWithInt fileNoteOn;
    [SerializeField] private GameEventWithInt fileNoteOff;
    [SerializeField] private GameEventWithString fileChordChange;
    [SerializeField] private GameEvent midiExternalFinish;

    [Header("Trigger note settings")]
    public int melodyChannel = 0;
    public int chordChannel = 15;

    [Header("Chord pre-read settings")]
    [SerializeField] private bool chordPreReadEnabled = true;
    /// <summary>
    /// Converted to ticks at the current tempo each frame. At 480 ticks per quarter and 120 BPM,
    /// 0.12 s is about 115 ticks ahead.
    /// </summary>
    [SerializeField] private float chordLookAheadSeconds = 0.12f;
    [SerializeField] private bool logChordPreRead = true;

    /// <summary>
    /// One cached external file. The bytes are what gets played, the events serve the chord and
    /// melody queries, and duration and last tick are taken from the load done while caching.
    /// </summary>
    private class MidiEntry
    {
        public string name;
        public string path;
        public byte[] bytes;
        public List<MPTKEvent> events = new List<MPTKEvent>();
        public List<ChordTrigger> chordTriggers = new List<ChordTrigger>();
        public double durationSeconds;
        public long tickLast;
    }

    /// <summary>
    /// A chord name tied to the tick of the first chord-channel note-on that shares that tick.
    /// </summary>
    private class ChordTrigger
    {
        public long tick;
        public string chord;
    }

    /// <summary>
    /// Filled only in ExternalFolder mode. Its order comes from the fileNames order or the folder
    /// sort, and its indices are the ones LoadMidiFile(int) and GetMidiNames use.
    /// </summary>
    private readonly List<MidiEntry> midiEntries = new List<MidiEntry>();
    /// <summary>
    /// The active table for the selected file, kept sorted by tick. UpdateChordPreRead reads it.
    /// </summary>
    private readonly List<ChordTrigger> chordTriggers = new List<ChordTrigger>();

    /// <summary>
    /// A database index in InternalDatabase mode and an index into midiEntries in ExternalFolder
    /// mode. -1 means nothing is selected.
    /// </summary>
    private int currentMidiIndex = -1;
    /// <summary>
    /// The position of the next chord not yet raised. Together with previousTick it lets
    /// UpdateChordPreRead spot a backward jump and find its place again.
    /// </summary>
    private int nextChordTriggerIndex = 0;
    private long previousTick = 0;
    private double tempoOverride = 120.0;
    /// <summary>
    /// Stays false until ChangeTempo is called, so until then each file plays at its own tempo.
    /// </summary>
    private bool hasTempoOverride = false;

    /// <summary>
    /// Only these text-bearing meta events are read as chord names.
    /// </summary>
    private static readonly HashSet<MPTKMeta> AllowedMeta = new HashSet<MPTKMeta>
    {
        MPTKMeta.Marker,
        MPTKMeta.CuePoint,
        MPTKMeta.Lyric,
        MPTKMeta.TextEvent
    };

    /// <summary>
    /// Falls back to any MidiFilePlayer in the scene. Both players get the same start and end
    /// handlers, and neither plays on its own.
    /// </summary>
    private void Awake()
    {
        if (midiFilePlayer == null)
        {
            midiFilePlayer = FindAnyObjectByType<MidiFilePlayer>();
        }

        if (midiFilePlayer == null)
        {
            Debug.LogError("MidiFilePlayer が見つかりません。");
            return;
        }

        midiFilePlayer.MPTK_PlayOnStart = false;
        midiFilePlayer.MPTK_DirectSendToPlayer = true;
        midiFilePlayer.MPTK_EnableChangeTempo = false;

        midiFilePlayer.OnEventStartPlayMidi.AddListener(OnStartPlay);
        midiFilePlayer.OnEventEndPlayMidi.AddListener(OnEndPlayMidi);

        if (midiExternalPlayer != null)
        {
            midiExternalPlayer.MPTK_PlayOnStart = false;
            midiExternalPlayer.MPTK_EnableChangeTempo = false;
            midiExternalPlayer.OnEventStartPlayMidi.AddListener(OnStartPlay);
            midiExternalPlayer.OnEventEndPlayMidi.AddListener(OnEndPlayMidi);
        }
    }

    private void Start()
    {
        // Melody forwarding is wired only when both note events are assigned. It is connected to
        // both players, since only the one in use produces events.
        if (fileNoteOn != null && fileNoteOff != null)
        {
            midiFilePlayer.OnEventNotesMidi.AddListener(OnMelodyMidiEvents);
            if (midiExternalPlayer != null)
            {
                midiExternalPlayer.OnEventNotesMidi.AddListener(OnMelodyMidiEvents);
            }
        }

        if (loadOnStart)
        {
            ReloadMidiList();
        }
    }

    private void Update()
    {
        UpdateChordPreRead();
    }

    /// <summary>
    /// In both modes the chord state is cleared first. InternalDatabase caches nothing and adopts
    /// whatever index the player already has.
    /// </summary>
    public void ReloadMidiList()
    {
        chordTriggers.Clear();
        nextChordTriggerIndex = 0;
        previousTick = 0;

        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            midiEntries.Clear();
            currentMidiIndex = midiFilePlayer != null ? midiFilePlayer.MPTK_MidiIndex : -1;
            Debug.Log($"InternalDatabase mode: skip external MIDI cache.");
            return;
        }

        midiEntries.Clear();
        currentMidiIndex = -1;

        // Any previous selection is dropped here, so after a reload the caller must select a file
        // again.
        CacheExternalFolderMidis();

        Debug.Log($"External MIDI cache completed. count={midiEntries.Count}");
    }

    private void CacheExternalFolderMidis()
    {
        string folder = GetResolvedMidiFolderPath();

        if (!Directory.Exists(folder))
        {
            Debug.LogWarning("MIDI folder not found: " + folder);
            return;
        }

        SearchOption searchOption = includeSubFolders
            ? SearchOption.AllDirectories
            : SearchOption.TopDirectoryOnly;

        // The filter is case-insensitive on the extension, so both .MID and .midi are accepted.
        string[] allPaths = Directory.GetFiles(folder, "*.*", searchOption)
            .Where(p => p.EndsWith(".mid", StringComparison.OrdinalIgnoreCase)
                     || p.EndsWith(".midi", StringComparison.OrdinalIgnoreCase))
            .ToArray();

        IEnumerable<string> targetPaths;

        // DBから取得したMIDI名の順番を指定された場合は、その順番を絶対優先する。
        // 存在しないものだけ除外し、OrderByなどで再ソートしない。
        if (fileNames != null && fileNames.Length > 0)
        {
            // Names that match no file are dropped, so entry indices close up. For fileNames
            // {"a","missing","b"} the entries are a at 0 and b at 1. A repeated name is cached
            // twice.
            targetPaths = fileNames
                .Select(name => FindExternalPathByName(allPaths, name))
                .Where(path => !string.IsNullOrEmpty(path));
        }
        else
        {
            // Sorted by full path, so with subfolders the folder path takes part in the order.
            targetPaths = allPaths.OrderBy(p => p);
        }

        foreach (string path in targetPaths)
        {
            // DB名取得のためにMPTK上へ一度ロードする。ただし外部モードの再生には使わない。
            object loaded = midiFilePlayer.MPTK_Load(path);
            if (loaded == null)
            {
                Debug.LogWarning($"External MIDI load failed: {path}");
                continue;
            }

            // Must run right after a successful MPTK_Load, because the events, duration and last
            // tick are read from what midiFilePlayer now holds.
            CacheCurrentLoadedExternalMidi(path);
        }
    }

    private void CacheCurrentLoadedExternalMidi(string path)
    {
        // Read from disk apart from the MPTK load, because ExternalFolder playback feeds these
        // bytes to midiExternalPlayer.
        byte[] bytes = File.ReadAllBytes(path);

        // The events go into a new list, so later loads into midiFilePlayer do not change which
        // events this entry holds.
        List<MPTKEvent> events = midiFilePlayer.MPTK_MidiEvents != null
            ? new List<MPTKEvent>(midiFilePlayer.MPTK_MidiEvents)
            : new List<MPTKEvent>();

        List<ChordTrigger> triggers = BuildChordTriggers(events);

        midiEntries.Add(new MidiEntry
        {
            name = Path.GetFileNameWithoutExtension(path),
            path = path,
            bytes = bytes,
            events = events,
            chordTriggers = triggers,
            durationSeconds = midiFilePlayer.MPTK_Duration.TotalSeconds,
            tickLast = midiFilePlayer.MPTK_TickLast
        });

        Debug.Log($"Cached external MIDI: {Path.GetFileName(path)}, bytes={bytes.Length}, events={events.Count}, chords={triggers.Count}");
    }

    /// <summary>
    /// Selects a file without playing it. In InternalDatabase mode the player loads it at once and
    /// the chord table is rebuilt from its events. In ExternalFolder mode the entry's prebuilt
    /// triggers are copied in. Only ExternalFolder mode checks the index range here.
    /// </summary>
    public void LoadMidiFile(int midiIndex)
    {
        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            if (midiFilePlayer == null) return;

            currentMidiIndex = midiIndex;

            // midiIndex は MidiPlayerGlobal.MPTK_ListMidi のIndex。
            midiFilePlayer.MPTK_MidiIndex = midiIndex;
            midiFilePlayer.MPTK_Load();

            BuildChordTriggerTableFromCurrentMidiFilePlayer();
            nextChordTriggerIndex = 0;
            previousTick = 0;

            Debug.Log($"Selected internal MIDI index={midiIndex}, name={midiFilePlayer.MPTK_MidiName}");
            return;
        }

        if (midiIndex < 0 || midiIndex >= midiEntries.Count)
        {
            Debug.LogWarning("Invalid external MIDI index: " + midiIndex);
            return;
        }

        currentMidiIndex = midiIndex;

        chordTriggers.Clear();
        chordTriggers.AddRange(midiEntries[currentMidiIndex].chordTriggers);

        nextChordTriggerIndex = 0;
        previousTick = 0;

        Debug.Log("Selected external MIDI: " + midiEntries[currentMidiIndex].name);
    }

    /// <summary>
    /// Both sides go through NormalizeName, so case, outer spaces and the extension are ignored. If
    /// no name matches, -1 goes on to LoadMidiFile(int), and the ExternalFolder branch rejects it
    /// with a warning.
    /// </summary>
    public void LoadMidiFile(string midiName)
    {
        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            int dbIndex = FindMidiDbIndex(midiName);
            LoadMidiFile(dbIndex);
            return;
        }

        int index = midiEntries.FindIndex(m => NormalizeName(m.name) == NormalizeName(midiName));
        LoadMidiFile(index);
    }

    public void Play()
    {
        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            if (midiFilePlayer == null) return;

            if (currentMidiIndex >= 0)
            {
                midiFilePlayer.MPTK_MidiIndex = currentMidiIndex;
            }

            // The file is loaded again and the table rebuilt before playing. The next chord index
            // is then taken from the player's current tick rather than reset to zero.
            midiFilePlayer.MPTK_Load();
            BuildChordTriggerTableFromCurrentMidiFilePlayer();

            previousTick = midiFilePlayer.MPTK_TickCurrent;
            nextChordTriggerIndex = FindNextChordIndex(previousTick);

            ApplyTempoOverride();
            midiFilePlayer.MPTK_Play(true);
            StartCoroutine(ApplyTempoAfterPlayStarted());
            return;
        }

        if (midiEntries.Count == 0)
        {
            Debug.LogWarning("No external MIDI entries.");
            return;
        }

        // If nothing is selected, the first cached entry is used.
        if (currentMidiIndex < 0)
        {
            LoadMidiFile(0);
        }

        MidiEntry entry = midiEntries[currentMidiIndex];

        if (midiExternalPlayer == null)
        {
            Debug.LogError("ExternalFolder mode requires MidiExternalPlayer.");
            return;
        }

        if (entry.bytes == null || entry.bytes.Length == 0)
        {
            Debug.LogError("Cached MIDI bytes are empty: " + entry.path);
            return;
        }

        // Any earlier playback is stopped before the cached bytes are played from tick 0.
        midiExternalPlayer.MPTK_Stop();

        previousTick = 0;
        nextChordTriggerIndex = 0;

        ApplyTempoOverride();
        midiExternalPlayer.MPTK_Play(entry.bytes);
        StartCoroutine(ApplyTempoAfterPlayStarted());
    }

    /// <summary>
    /// Applies the override again one frame and two frames after MPTK_Play, once playback has
    /// begun, on top of the call made just before playing.
    /// </summary>
    private IEnumerator ApplyTempoAfterPlayStarted()
    {
        yield return null;
        ApplyTempoOverride();
        yield return null;
        ApplyTempoOverride();
    }

    /// <summary>
    /// Both players get the override whatever the mode is, with tempo change following turned off
    /// as Awake also does.
    /// </summary>
    private void ApplyTempoOverride()
    {
        if (!hasTempoOverride) return;

        if (midiFilePlayer != null)
        {
            midiFilePlayer.MPTK_EnableChangeTempo = false;
            midiFilePlayer.MPTK_Tempo = tempoOverride;
        }

        if (midiExternalPlayer != null)
        {
            midiExternalPlayer.MPTK_EnableChangeTempo = false;
            midiExternalPlayer.MPTK_Tempo = tempoOverride;
        }
    }

    /// <summary>
    /// Shared by both players. It realigns the chord index to where playback actually begins, so
    /// chords before the start tick are not raised.
    /// </summary>
    private void OnStartPlay(string midiName)
    {
        ApplyTempoOverride();

        previousTick = GetCurrentTick();
        nextChordTriggerIndex = FindNextChordIndex(previousTick);

        Debug.Log($"再生開始: {GetCurrentMidiName()} tempo={GetTempo()}");
    }

    /// <summary>
    /// Only a natural end of the file raises midiExternalFinish. Other end reasons are ignored.
    /// </summary>
    private void OnEndPlayMidi(string midiName, EventEndMidiEnum reason)
    {
        if (reason == EventEndMidiEnum.MidiEnd && midiExternalFinish != null)
        {
            midiExternalFinish.Raise();
        }
    }
    /// <summary>
    /// Skipped when disabled, when no event is assigned, while stopped or paused, and when the
    /// table is empty.
    /// </summary>
    private void UpdateChordPreRead()
    {
        if (!chordPreReadEnabled) return;
        if (fileChordChange == null) return;

        if (!GetIsPlaying()) return;
        if (GetIsPaused()) return;
        if (chordTriggers.Count == 0) return;

        long currentTick = GetCurrentTick();

        // The tick went backwards, for example after a loop restart or a seek back. The index is
        // found again so that earlier chords can fire once more.
        if (currentTick < previousTick)
        {
            nextChordTriggerIndex = FindNextChordIndex(currentTick);
        }

        previousTick = currentTick;

        long lookAheadTick = currentTick + SecondsToTicksByCurrentTempo(chordLookAheadSeconds);

        // All triggers up to the look-ahead fire in the same frame. If a frame covers two chords,
        // both are raised in order.
        while (nextChordTriggerIndex < chordTriggers.Count &&
               chordTriggers[nextChordTriggerIndex].tick <= lookAheadTick)
        {
            ChordTrigger trigger = chordTriggers[nextChordTriggerIndex];

            fileChordChange.Raise(trigger.chord);

            if (logChordPreRead)
            {
                Debug.Log($"Chord PreRead -> {trigger.chord} tick={trigger.tick}");
            }

            nextChordTriggerIndex++;
        }
    }

    /// <summary>
    /// Used only for midiFilePlayer, that is for InternalDatabase mode and the non-external branch
    /// of SetChordChannel.
    /// </summary>
    private void BuildChordTriggerTableFromCurrentMidiFilePlayer()
    {
        chordTriggers.Clear();

        if (midiFilePlayer == null || midiFilePlayer.MPTK_MidiEvents == null)
        {
            return;
        }

        chordTriggers.AddRange(BuildChordTriggers(midiFilePlayer.MPTK_MidiEvents));

        if (logChordPreRead)
        {
            Debug.Log($"Chord trigger table built. Count={chordTriggers.Count}");
        }
    }

    /// <summary>
    /// Two passes. First, each non-empty trimmed text, marker, cue or lyric meta becomes a chord
    /// name for its tick, and a later text at the same tick replaces an earlier one. Second, one
    /// trigger is added for each tick where a sounding note-on on chordChannel shares it, however
    /// many notes the chord has. Text with no chord note at its tick is ignored.
    /// </summary>
    private List<ChordTrigger> BuildChordTriggers(List<MPTKEvent> midiEvents)
    {
        var result = new List<ChordTrigger>();
        var triggerByTick = new Dictionary<long, string>();

        foreach (MPTKEvent mptkEvent in midiEvents)
        {
            if (mptkEvent.Command == MPTKCommand.MetaEvent &&
                AllowedMeta.Contains(mptkEvent.Meta))
            {
                string text = mptkEvent.Info?.Trim();

                if (!string.IsNullOrEmpty(text))
                {
                    triggerByTick[mptkEvent.Tick] = text;
                }
            }
        }

        foreach (MPTKEvent mptkEvent in midiEvents)
        {
            if (mptkEvent.Command == MPTKCommand.NoteOn &&
                mptkEvent.Velocity > 0 &&
                mptkEvent.Channel == chordChannel &&
                triggerByTick.Remove(mptkEvent.Tick, out string chord))
            {
                result.Add(new ChordTrigger
                {
                    tick = mptkEvent.Tick,
                    chord = chord
                });
            }
        }

        // The events may not come in tick order. FindNextChordIndex and the pre-read loop both
        // rely on this ascending sort.
        result.Sort((a, b) => a.tick.CompareTo(b.tick));

        return result;
    }

    /// <summary>
    /// A linear scan that returns the first trigger at or after the tick. When every trigger is
    /// earlier it returns Count, so nothing more fires.
    /// </summary>
    private int FindNextChordIndex(long currentTick)
    {
        for (int i = 0; i < chordTriggers.Count; i++)
        {
            if (chordTriggers[i].tick >= currentTick)
            {
                return i;
            }
        }

        return chordTriggers.Count;
    }

    /// <summary>
    /// Ticks equal seconds × ticks per quarter × BPM / 60. For example 0.12 × 480 × 120 / 60 =
    /// 115.2, which rounds to 115. A tempo of zero or less counts as 120, and the result is never
    /// below 1.
    /// </summary>
    private long SecondsToTicksByCurrentTempo(float seconds)
    {
        int ticksPerQuarter = GetDeltaTicksPerQuarterNote();
        if (ticksPerQuarter <= 0) return 1;

        double currentTempo = GetTempo();
        if (currentTempo <= 0.0) currentTempo = 120.0;

        double tickTemp = seconds * ticksPerQuarter * currentTempo / 60.0;

        return Math.Max(1, (long)Math.Round(tickTemp));
    }

    /// <summary>
    /// Only melodyChannel events are forwarded, and the event value is sent as the note. A NoteOn
    /// with velocity 0 is neither forwarded as on nor treated as off. Only an explicit NoteOff
    /// raises fileNoteOff.
    /// </summary>
    private void OnMelodyMidiEvents(List<MPTKEvent> midiEvents)
    {
        foreach (MPTKEvent mptkEvent in midiEvents)
        {
            if (mptkEvent.Channel != melodyChannel) continue;

            if (mptkEvent.Command == MPTKCommand.NoteOn && mptkEvent.Velocity > 0)
            {
                if (fileNoteOn != null)
                {
                    fileNoteOn.Raise(mptkEvent.Value);
                }
            }
            else if (mptkEvent.Command == MPTKCommand.NoteOff)
            {
                if (fileNoteOff != null)
                {
                    fileNoteOff.Raise(mptkEvent.Value);
                }
            }
        }
    }

    // DB連携用: MPTK_ListMidi内のMIDI名
    public string[] GetMidiNames()
    {
        // InternalDatabase lists every database label. ExternalFolder lists only the cached
        // entries, in cache order.
        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            if (MidiPlayerGlobal.MPTK_ListMidi == null) return Array.Empty<string>();
            return MidiPlayerGlobal.MPTK_ListMidi.Select(m => m.Label).ToArray();
        }

        return midiEntries.Select(m => m.name).ToArray();
    }

    public int GetMidiCount()
    {
        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            if (MidiPlayerGlobal.MPTK_ListMidi == null) return 0;
            return MidiPlayerGlobal.MPTK_ListMidi.Count;
        }

        return midiEntries.Count;
    }

    public int GetCurrentMidiIndex()
    {
        return currentMidiIndex;
    }

    public string GetCurrentMidiName()
    {
        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            return midiFilePlayer != null ? midiFilePlayer.MPTK_MidiName : "";
        }

        if (currentMidiIndex < 0 || currentMidiIndex >= midiEntries.Count) return "";
        return midiEntries[currentMidiIndex].name;
    }

    /// <summary>
    /// The channel comes from the parameter, which hides the field of the same name, so this may
    /// differ from the channel the pre-read uses.
    /// </summary>
    public string[] GetDistinctChords(int chordChannel)
    {
        List<MPTKEvent> midiEvents = GetCurrentMidiEvents();
        if (midiEvents == null) return Array.Empty<string>();

        return ExtractDistinctChords(midiEvents, chordChannel);
    }

    /// <summary>
    /// Unlike BuildChordTriggers, a tick's text is not consumed, so each chord note at that tick
    /// adds it again. Distinct then collapses the repeats, and the first-appearance order is kept.
    /// </summary>
    private string[] ExtractDistinctChords(List<MPTKEvent> midiEvents, int targetChordChannel)
    {
        var triggerTickToChord = new Dictionary<long, string>();
        var result = new List<string>();

        foreach (MPTKEvent mptkEvent in midiEvents)
        {
            if (mptkEvent.Command == MPTKCommand.MetaEvent &&
                AllowedMeta.Contains(mptkEvent.Meta))
            {
                string text = mptkEvent.Info?.Trim();

                if (!string.IsNullOrEmpty(text))
                {
                    triggerTickToChord[mptkEvent.Tick] = text;
                }
            }
        }

        foreach (MPTKEvent mptkEvent in midiEvents)
        {
            if (mptkEvent.Command == MPTKCommand.NoteOn &&
                mptkEvent.Velocity > 0 &&
                mptkEvent.Channel == targetChordChannel &&
                triggerTickToChord.TryGetValue(mptkEvent.Tick, out string chord))
            {
                result.Add(chord);
            }
        }

        return result.Distinct().ToArray();
    }

    /// <summary>
    /// The parameter hides the melodyChannel field. Notes are chosen by a note number above 0, not
    /// by velocity, and a file without melody notes gives 0.
    /// </summary>
    public int GetDiffFromCenter(int melodyChannel, int baseKey)
    {
        List<MPTKEvent> midiEvents = GetCurrentMidiEvents();
        if (midiEvents == null) return 0;

        List<int> melodyKeyList = new List<int>();

        foreach (MPTKEvent mptkEvent in midiEvents)
        {
            if (mptkEvent.Command == MPTKCommand.NoteOn &&
                mptkEvent.Value > 0 &&
                mptkEvent.Channel == melodyChannel)
            {
                melodyKeyList.Add(mptkEvent.Value);
            }
        }

        if (melodyKeyList.Count == 0) return 0;

        int lowKey = melodyKeyList.Min();
        int highKey = melodyKeyList.Max();

        // The division is floored, so octaves is always a whole number, the nearest octave either
        // way. For example, a melody from 60 to 72 gives centre 66, and with baseKey 60 that is
        // (66 - 60 + 6) / 12 = 1, a shift of +12. A centre of 40 gives -14 / 12, floored to -2,
        // a shift of -24.
        float octaves = (float)Math.Floor(((int)((highKey + lowKey) * 0.5) - baseKey + 6) / 12.0);
        // octaves is already whole, so the rounding keeps its size, and the sign is put back just
        // below. For example -2 becomes a shift of 24 and then -24.
        int shift = (int)(12 * Math.Round(Math.Abs(octaves), MidpointRounding.AwayFromZero));

        if (octaves < 0) shift *= -1;

        return shift;
    }

    /// <summary>
    /// InternalDatabase returns the player's live event list, and ExternalFolder returns the cached
    /// copy. The result is null when nothing is selected or there is no player.
    /// </summary>
    private List<MPTKEvent> GetCurrentMidiEvents()
    {
        if (sourceMode == MidiSourceMode.InternalDatabase)
        {
            return midiFilePlayer != null ? midiFilePlayer.MPTK_MidiEvents : null;
        }

        if (currentMidiIndex < 0 || currentMidiIndex >= midiEntries.Count) return null;
        return midiEntries[currentMidiIndex].events;
    }

    /// <summary>
    /// Counts what remains to the last tick under the fixed time signature given. With 480 ticks
    /// per quarter in 4/4, a beat is 480 ticks and a bar 1920. So 5000 remaining ticks give 2 bars
    /// and 1160 left over, which is beat 2 and 200 ticks, shown as 02|03|200 when beats are
    /// one-based. In 6/8 a beat is 240 ticks.
    /// </summary>
    public string GetRemainingBarBeatTickString(
        int timeSignatureNumerator,
        int timeSignatureDenominator,
        bool oneBasedBeat = true,
        bool includeTicks = true)
    {
        int deltaTicksPerQuarterNote = GetDeltaTicksPerQuarterNote();
        // Without a tick resolution, placeholder dashes are shown instead.
        if (deltaTicksPerQuarterNote <= 0)
        {
            return $"残り小節: --|--{(includeTicks ? "|---" : "")}";
        }

        long currentTick = GetCurrentTick();
        long tickLast = GetTickLast();
        long remainingTicks = Math.Max(0, tickLast - currentTick);

        long ticksPerBeat = (long)Math.Round(deltaTicksPerQuarterNote * (4.0 / timeSignatureDenominator));
        if (ticksPerBeat <= 0) ticksPerBeat = 1;

        long ticksPerMeasure = ticksPerBeat * Math.Max(1, timeSignatureNumerator);

        long remainingMeasures = remainingTicks / ticksPerMeasure;
        long ticksInCurrentMeasure = remainingTicks % ticksPerMeasure;

        long currentBeat = ticksInCurrentMeasure / ticksPerBeat;
        long ticksInBeat = ticksInCurrentMeasure % ticksPerBeat;

        long displayBeat = oneBasedBeat ? currentBeat + 1 : currentBeat;

        if (!includeTicks)
        {
            return $"残り小節: {remainingMeasures:00}|{displayBeat:00}";
        }

        return $"残り小節: {remainingMeasures:00}|{displayBeat:00}|{ticksInBeat:000}";
    }

    public void SetSourceMode(MidiSourceMode mode, bool reload = true)
    {
        sourceMode = mode;

        if (reload)
        {
            ReloadMidiList();
        }
    }

    public void SetFileNames(string[] orderedFileNames, bool reload = true)
    {
        // Null becomes an empty array, and CacheExternalFolderMidis then takes the whole folder in
        // sorted order. A reload happens only in ExternalFolder mode.
        fileNames = orderedFileNames ?? Array.Empty<string>();

        if (sourceMode == MidiSourceMode.ExternalFolder && reload)
        {
            ReloadMidiList();
        }
    }

    /// <summary>
    /// Only the player used by the current mode is changed.
    /// </summary>
    public void SetRepeatable(bool repeat)
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            midiExternalPlayer.MPTK_MidiAutoRestart = repeat;
        }
        else if (midiFilePlayer != null)
        {
            midiFilePlayer.MPTK_MidiAutoRestart = repeat;
        }
    }

    public void SetMelodyChannel(int melodyCh)
    {
        melodyChannel = melodyCh;
    }

    /// <summary>
    /// ExternalFolder triggers were built per entry with the old channel, so everything is
    /// recached. That clears the selection, and a file must be loaded again. InternalDatabase
    /// rebuilds from the file already loaded.
    /// </summary>
    public void SetChordChannel(int chordCh)
    {
        chordChannel = chordCh;

        if (sourceMode == MidiSourceMode.ExternalFolder)
        {
            ReloadMidiList();
        }
        else
        {
            BuildChordTriggerTableFromCurrentMidiFilePlayer();
        }
    }

    /// <summary>
    /// ExternalFolder mode with no external player falls back to midiFilePlayer, as the other
    /// mode-dependent getters do. 0 means no player, and SecondsToTicksByCurrentTempo treats that
    /// as 120.
    /// </summary>
    public double GetTempo()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            return midiExternalPlayer.MPTK_Tempo;
        }

        return midiFilePlayer != null ? midiFilePlayer.MPTK_Tempo : 0;
    }

    /// <summary>
    /// The override is stored, so Play and OnStartPlay apply it again to each later file.
    /// </summary>
    public void ChangeTempo(double tempo)
    {
        tempoOverride = tempo;
        hasTempoOverride = true;
        ApplyTempoOverride();
    }

    /// <summary>
    /// ExternalFolder prefers the duration saved at cache time and reads the player only when
    /// nothing is selected.
    /// </summary>
    public double GetDuration()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder)
        {
            if (currentMidiIndex >= 0 && currentMidiIndex < midiEntries.Count)
            {
                return midiEntries[currentMidiIndex].durationSeconds;
            }

            return midiExternalPlayer != null ? midiExternalPlayer.MPTK_Duration.TotalSeconds : 0;
        }

        return midiFilePlayer != null ? midiFilePlayer.MPTK_Duration.TotalSeconds : 0;
    }

    public void SetMidiChannelEnabled(int channel, bool isPlayable)
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            if (midiExternalPlayer.MPTK_Channels != null)
            {
                midiExternalPlayer.MPTK_Channels[channel].Enable = isPlayable;
            }
        }
        else if (midiFilePlayer != null && midiFilePlayer.MPTK_Channels != null)
        {
            midiFilePlayer.MPTK_Channels[channel].Enable = isPlayable;
        }
    }

    public bool GetIsPlaying()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            return midiExternalPlayer.MPTK_IsPlaying;
        }

        return midiFilePlayer != null && midiFilePlayer.MPTK_IsPlaying;
    }

    public bool GetIsPaused()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            return midiExternalPlayer.MPTK_IsPaused;
        }

        return midiFilePlayer != null && midiFilePlayer.MPTK_IsPaused;
    }

    public void Pause()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            midiExternalPlayer.MPTK_Pause(-1f);
        }
        else if (midiFilePlayer != null)
        {
            midiFilePlayer.MPTK_Pause(-1f);
        }
    }

    /// <summary>
    /// Both players are stopped whatever the mode, and the chord position is reset to the start.
    /// </summary>
    public void Stop()
    {
        if (midiFilePlayer != null)
        {
            midiFilePlayer.MPTK_Stop();
        }

        if (midiExternalPlayer != null)
        {
            midiExternalPlayer.MPTK_Stop();
        }

        nextChordTriggerIndex = 0;
        previousTick = 0;
    }

    private long GetCurrentTick()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            return midiExternalPlayer.MPTK_TickCurrent;
        }

        return midiFilePlayer != null ? midiFilePlayer.MPTK_TickCurrent : 0;
    }

    /// <summary>
    /// Like GetDuration, ExternalFolder mode prefers the value cached for the selected entry.
    /// </summary>
    private long GetTickLast()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder)
        {
            if (currentMidiIndex >= 0 && currentMidiIndex < midiEntries.Count)
            {
                return midiEntries[currentMidiIndex].tickLast;
            }

            return midiExternalPlayer != null ? midiExternalPlayer.MPTK_TickLast : 0;
        }

        return midiFilePlayer != null ? midiFilePlayer.MPTK_TickLast : 0;
    }

    private int GetDeltaTicksPerQuarterNote()
    {
        if (sourceMode == MidiSourceMode.ExternalFolder && midiExternalPlayer != null)
        {
            return midiExternalPlayer.MPTK_DeltaTicksPerQuarterNote;
        }

        return midiFilePlayer != null ? midiFilePlayer.MPTK_DeltaTicksPerQuarterNote : 0;
    }

    /// <summary>
    /// A linear search over the database labels. The first normalized match wins, and -1 is
    /// returned when the list is missing or nothing matches.
    /// </summary>
    private int FindMidiDbIndex(string midiName)
    {
        if (MidiPlayerGlobal.MPTK_ListMidi == null) return -1;

        string target = NormalizeName(midiName);

        for (int i = 0; i < MidiPlayerGlobal.MPTK_ListMidi.Count; i++)
        {
            if (NormalizeName(MidiPlayerGlobal.MPTK_ListMidi[i].Label) == target)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The requested name can be given with or without an extension. "Song.MID" becomes "song" and
    /// matches ".../song.mid". With subfolders, the first path with that name in allPaths wins.
    /// Null is returned, with a warning, when nothing matches.
    /// </summary>
    private string FindExternalPathByName(string[] allPaths, string requestedName)
    {
        string normalized = NormalizeName(requestedName);

        string found = allPaths.FirstOrDefault(p =>
            NormalizeName(Path.GetFileNameWithoutExtension(p)) == normalized ||
            NormalizeName(Path.GetFileName(p)) == normalized);

        if (found == null)
        {
            Debug.LogWarning("External MIDI not found: " + requestedName);
        }

        return found;
    }

    private string GetResolvedMidiFolderPath()
    {
        if (!string.IsNullOrWhiteSpace(midiFolderPath))
        {
            return midiFolderPath;
        }

        return Path.Combine(Application.streamingAssetsPath, "Midis");
    }

    /// <summary>
    /// Strips any directory and extension, then trims and lowercases. "dir/Song.MID" becomes
    /// "song", and null or whitespace becomes "".
    /// </summary>
    private string NormalizeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "";

        return Path.GetFileNameWithoutExtension(name)
            .Trim()
            .ToLowerInvariant();
    }
}
