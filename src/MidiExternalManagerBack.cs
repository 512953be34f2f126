/*
 * Wraps a MidiExternalPlayer for the scene: it loads a file, passes play, pause, stop, tempo and
 * channel-enable requests through, and reports duration, play state and bars left. Each batch of
 * events the player emits goes to two listeners: one raises note-on and note-off game events for
 * notes on melodyChannel, the other raises a chord-change event with the meta text found at the
 * tick of a chordChannel note. GetDiffFromCenter reads the whole loaded event list to find the
 * melody's octave offset from a key.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MidiPlayerTK;
using ScriptableEvent;
using UnityEngine;

public class MidiExternalManagerBack : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private MidiExternalPlayer midiExternalPlayer;
    /// <summary>
    /// These two receive the MIDI note number (evt.Value) of melody-channel notes.
    /// </summary>
    [SerializeField] private GameEventWithInt externalNoteOn;
    [SerializeField] private GameEventWithInt externalNoteOff;
    [SerializeField] private GameEventWithString externalChordChange;

    [Header("Trigger note settings")]
    public int melodyChannel;

    public int chordChannel = 15;
    /// <summary>
    /// Only these meta kinds are read as chord labels; other meta events are ignored.
    /// </summary>
    private static readonly HashSet<MPTKMeta> AllowedMeta = new HashSet<MPTKMeta>
    {
        MPTKMeta.Marker, MPTKMeta.CuePoint, MPTKMeta.Lyric, MPTKMeta.TextEvent
    };

    private void Awake()
    {
        if (midiExternalPlayer != null)
            midiExternalPlayer.OnEventStartPlayMidi.AddListener(OnStartPlay);
    }

    private void Start()
    {
        if (midiExternalPlayer != null)
        {
            midiExternalPlayer.OnEventNotesMidi.AddListener(OnMelodyMidiEvents);
            midiExternalPlayer.MPTK_EnableChangeTempo = true;
            // Both handlers listen to the same event, so each batch is scanned once per handler.
            midiExternalPlayer.OnEventNotesMidi.AddListener(OnChordMidiEvents);
        }
    }

    public void LoadMidi(string uri)
    {
        // A missing file is only logged, and nothing is loaded.
        if (File.Exists(uri))
        {
            Debug.Log("MIDI ファイルを再生: " + uri);
            midiExternalPlayer.MPTK_MidiName = "file://" + uri;
            midiExternalPlayer.MPTK_Load(uri);
        }
        else
        {
            Debug.LogError("MIDI ファイルが存在しません: " + uri);
        }
    }

    private void OnStartPlay(string midiName)
    {
        Debug.Log("🎵 再生開始: " + midiName);
        Debug.Log("⌛ Duration (秒): " + midiExternalPlayer.MPTK_Duration.TotalSeconds);

        // These bounds are in ticks; with Enabled false they have no effect until the loop is
        // enabled.
        midiExternalPlayer.MPTK_InnerLoop.Enabled = false;
        midiExternalPlayer.MPTK_InnerLoop.Start = 10000;
        midiExternalPlayer.MPTK_InnerLoop.End = 10200;
        midiExternalPlayer.MPTK_InnerLoop.Resume = 10000;
        midiExternalPlayer.MPTK_InnerLoop.Log = true;
    }

    public int GetDiffFromCenter(int melodyChannel, int baseKey)
    {
        var events = midiExternalPlayer.MPTK_MidiEvents;
        if (events != null)
        {
            var noteNumbers = new List<int>();
            // Scans every event of the loaded song, not only those already played; the channel
            // here is the parameter, which shadows the melodyChannel field.
            foreach (var e in events)
                //知りたいチャンネルのノートオンのイベントなら
                if (e.Command == MPTKCommand.NoteOn && e.Value > 0 && e.Channel == melodyChannel)
                    noteNumbers.Add(e.Value);

            if (noteNumbers.Count == 0) return 0;

            // The octaves are floored, so the shift is the nearest whole octave either way. Notes
            // 60..72 with baseKey 60 give (66-60+6)/12 = 1, which returns 12, while 60..67 gives
            // 9/12, floored to 0, and a centre 9 below baseKey gives -3/12, floored to -1.
            float center = (float)System.Math.Floor(((noteNumbers.Max() + noteNumbers.Min()) / 2 - baseKey + 6) / 12.0);
            // center is already a whole number, so this turns it into semitones with the sign
            // restored: 1 gives 12 and -1 gives -12.
            var result = (int)(12 * System.Math.Round(System.Math.Abs(center), System.MidpointRounding.AwayFromZero));
            if (center < 0) result *= -1;
            return result;
        }

        return 0;
    }

    /// <param name="timeSignatureDenominator">分母</param>
    public string GetRemainingBarBeatTickString(
        int timeSignatureNumerator,
        int timeSignatureDenominator,
        bool oneBasedBeat = true,
        bool includeTicks = true)
    {
        if (midiExternalPlayer == null) return "残り小節: --|--" + (includeTicks ? "|---" : "");

        // 四分音符あたりのTick数
        var ticksPerQuarter = midiExternalPlayer.MPTK_DeltaTicksPerQuarterNote;
        if (ticksPerQuarter <= 0) return "残り小節: --|--" + (includeTicks ? "|---" : "");

        // 曲の現在Tickと終端Tick
        var playPos = midiExternalPlayer.MPTK_TickCurrent;
        var endPos = midiExternalPlayer.MPTK_TickLast;

        // 引き算して残り時間を求める
        var remaining = System.Math.Max(0L, endPos - playPos);

        // 1拍のTick数を分母に基づいて計算（例：分母4→ticksPerQuarter、分母8→半分）
        var ticksPerBeat = (long)System.Math.Round(ticksPerQuarter * (4.0 / timeSignatureDenominator));
        // A beat is at least one tick and the numerator at least 1, so the divisions below never
        // divide by zero.
        if (ticksPerBeat <= 0) ticksPerBeat = 1;

        // 1小節あたりのTick数（拍子数に分母基準の拍単位）
        var ticksPerBar = ticksPerBeat * System.Math.Max(1, timeSignatureNumerator);

        // 残り小節・残り拍・残りtick
        var barsRemaining = remaining / ticksPerBar;
        // Example: 480 ticks per quarter in 6/8 gives 240 per beat and 1440 per bar; 3000 ticks
        // left is 2 bars with 120 over, beat index 0, so the text reads 02|01|120.
        var remainderAfterBars = remaining % ticksPerBar;
        var beatIndex = remainderAfterBars / ticksPerBeat;
        var remainderTicks = remainderAfterBars % ticksPerBeat;

        // 拍表示（0始まり or 1始まり）
        var displayedBeat = oneBasedBeat ? beatIndex + 1 : beatIndex;

        // 出力整形（小節|拍|tick、または小節|拍のみ）
        if (includeTicks)
            return $"残り小節: {barsRemaining:00}|{displayedBeat:00}|{remainderTicks:000}";
        return $"残り小節: {barsRemaining:00}|{displayedBeat:00}";
    }

    public void SetMelodyChannel(int melodyCh)
    {
        melodyChannel = melodyCh;
    }

    private void OnMelodyMidiEvents(List<MPTKEvent> midiEvents)
    {
        foreach (var evt in midiEvents)
        {
            if (evt.Channel != melodyChannel)
                continue;
            // A NoteOn with velocity 0 raises neither event; only NoteOff commands raise the off
            // event.
            if (evt.Command == MPTKCommand.NoteOn && evt.Velocity > 0)
                externalNoteOn.Raise(evt.Value);
            else if (evt.Command == MPTKCommand.NoteOff)
                externalNoteOff.Raise(evt.Value);
        }
    }

    public void SetChordChannel(int chordCh)
    {
        // Setting the channel also disables playback on it; the channel set before keeps its
        // current Enable state.
        chordChannel = chordCh;
        // 伴奏ch（今は15）をミュート
        if (midiExternalPlayer.MPTK_Channels != null)
            midiExternalPlayer.MPTK_Channels[chordCh].Enable = false;
    }

    /// <summary>
    /// A chord is matched only when its meta text and a chord-channel NoteOn are in the same batch
    /// with an equal Tick. If several metas share a tick, the last one wins. A chord struck as
    /// several notes on one tick is raised once.
    /// </summary>
    private void OnChordMidiEvents(List<MPTKEvent> midiEvents)
    {
        //メタの内容をtickごとに辞書に入れておく
        var chordAtTick = new Dictionary<long, string>();
        var raisedTicks = new HashSet<long>();
        foreach (var evt in midiEvents)
            if (evt.Command == MPTKCommand.MetaEvent && AllowedMeta.Contains(evt.Meta))
            {
                // Blank texts are not stored, so they cannot overwrite a real label at the same
                // tick.
                var info = evt.Info?.Trim();
                if (!string.IsNullOrEmpty(info))
                    chordAtTick[evt.Tick] = info;
            }

        // Runs after the whole batch is mapped, so a meta event listed after its note still
        // matches.
        foreach (var evt in midiEvents)
            if (evt.Command == MPTKCommand.NoteOn && evt.Velocity > 0 && evt.Channel == chordChannel)
                if (chordAtTick.TryGetValue(evt.Tick, out var chordText))
                {
                    if (!raisedTicks.Add(evt.Tick)) continue;
                    externalChordChange.Raise(chordText);
                    Debug.Log($"Chord -> {chordText} (tick={evt.Tick})");
                }
                else
                {
                    // Logged once per unlabelled chord-channel note, so a three-note chord warns
                    // three times.
                    Debug.LogWarning($"Marker note without meta text at tick={evt.Tick}");
                }
    }

    public double GetTempo()
    {
        return midiExternalPlayer.MPTK_Tempo;
    }

    public void ChangeTempo(double tempo)
    {
        midiExternalPlayer.MPTK_Tempo = tempo;
    }

    public double GetDuration()
    {
        return midiExternalPlayer.MPTK_Duration.TotalSeconds;
    }

    //チャンネルごとの再生有効状態
    public void SetMidiChannelEnabled(int channel, bool isPlayable)
    {
        // Does nothing when the player exposes no channel array.
        if (midiExternalPlayer.MPTK_Channels != null)
            midiExternalPlayer.MPTK_Channels[channel].Enable = isPlayable;
    }


    public bool GetIsPlaying()
    {
        return midiExternalPlayer.MPTK_IsPlaying;
    }

    public bool GetIsPaused()
    {
        return midiExternalPlayer.MPTK_IsPaused;
    }

    public void Play()
    {
        midiExternalPlayer.MPTK_Play(false);
    }

    // ⏸ 一時停止
    public void Pause()
    {
        midiExternalPlayer.MPTK_Pause(-1f);
    }

    // ⏹ 停止して先頭に戻る（完全停止）
    public void Stop()
    {
        midiExternalPlayer.MPTK_Stop();
    }
}
