/*
 * Drives a MIDI file player and turns what it plays into game events. Notes on the melody channel
 * are forwarded live as note-on and note-off events. Chord names are read ahead of playback: a
 * tick-sorted table pairs each chord-channel NoteOn with text meta events on the same tick, and
 * Update walks that table each frame, raising the chord event slightly before its tick by a
 * look-ahead converted from seconds to ticks at the current tempo. The table index and the last
 * seen tick are shared state, so Play, Stop, the start-play callback and channel changes each put
 * them back in step with the playback position. Other public methods read the loaded song to get a
 * pitch offset, its distinct chords and the remaining bars.
 */
using MidiPlayerTK;
using ScriptableEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class MidiFileManagerBack : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField]
        private MidiFilePlayer midiFilePlayer;
        [SerializeField]
        private GameEventWithInt fileNoteOn;
        [SerializeField]
        private GameEventWithInt fileNoteOff;
        [SerializeField]
        private GameEventWithString fileChordChange;

        [Header("Trigger note settings")]
        public int melodyChannel;
        /// <summary>
        /// Channel whose NoteOn events mark chord changes; changing it through SetChordChannel
        /// rebuilds the trigger table.
        /// </summary>
        public int chordChannel = 15;

        [Header("Chord pre-read settings")]
        [SerializeField]
        private bool chordPreReadEnabled = true;

        [Tooltip("コード発音遅延を補正する先読み秒数。まずは 0.08〜0.15 推奨。")]
        [SerializeField]
        private float chordLookAheadSeconds = 0.12f;

        [SerializeField]
        private bool logChordPreRead = true;

        /// <summary>
        /// Chord changes in ascending tick order, at most one per tick, filled only by
        /// BuildChordTriggerTable.
        /// </summary>
        private readonly List<ChordTrigger> chordTriggers = new List<ChordTrigger>();
        /// <summary>
        /// Index of the first trigger not yet raised for the current position; triggers before it
        /// have been raised or skipped.
        /// </summary>
        private int nextChordTriggerIndex = 0;
        /// <summary>
        /// Tick seen on the previous frame, used to notice the position moving backwards; -1 until
        /// playback starts.
        /// </summary>
        private long previousTick = -1;

        /// <summary>
        /// Text-carrying meta event types whose text is taken as a chord name.
        /// </summary>
        private static readonly HashSet<MPTKMeta> AllowedMeta = new HashSet<MPTKMeta>
        {
            MPTKMeta.Lyric, // Lyrics text
            MPTKMeta.Marker, // Marker text
            MPTKMeta.CuePoint, // Cue Point text
            MPTKMeta.TextEvent // Text event, free text.
        };

        /// <summary>
        /// Pairs a chord name with the tick of the chord-channel note that triggers it.
        /// </summary>
        private class ChordTrigger
        {
            public long tick;
            public string chord;
        }
        
        private void Awake()
        {
            // Subscribing here lets OnStartPlay rebuild the table and reposition the index
            // whenever playback starts.
            if (midiFilePlayer != null)
            {
                midiFilePlayer.OnEventStartPlayMidi.AddListener(OnStartPlay);
            }
        }

        private void Start()
        {
            if (midiFilePlayer != null)
            {
                // OnMelodyMidiEvents raises both events without null checks, so it is only
                // subscribed when both are assigned.
                if (fileNoteOn != null && fileNoteOff != null)
                {
                    midiFilePlayer.OnEventNotesMidi.AddListener(OnMelodyMidiEvents);
                }

                midiFilePlayer.MPTK_EnableChangeTempo = true;
            }
        }

        private void Update()
        {
            UpdateChordPreRead();
        }
        
        public void LoadMidiFile(int midiIndex)
        {
            midiFilePlayer.MPTK_MidiIndex = midiIndex;
            midiFilePlayer.MPTK_Load();
            // The table is built here as well as on start-play, so chord data is ready as soon as
            // the file is loaded.
            BuildChordTriggerTable();
        }

        private void OnStartPlay(string midiName)
        {
            Debug.Log($"🎵 再生開始: {midiName}");
            Debug.Log($"⌛ Duration (秒): {midiFilePlayer.MPTK_Duration.TotalSeconds}");
        
            BuildChordTriggerTable();
        
            // The index is placed at the first trigger at or after the start position, so chords
            // before it are not raised.
            previousTick = midiFilePlayer.MPTK_TickCurrent;
            nextChordTriggerIndex = FindNextChordIndex(previousTick);

            midiFilePlayer.MPTK_InnerLoop.Enabled = false;
            midiFilePlayer.MPTK_InnerLoop.Start = 10000;
            midiFilePlayer.MPTK_InnerLoop.End = 10200;
            midiFilePlayer.MPTK_InnerLoop.Resume = 10000;
            midiFilePlayer.MPTK_InnerLoop.Log = true;
        }
        
        private void UpdateChordPreRead()
        {
            // Each guard ends the frame without touching the index or previousTick, so a paused
            // song keeps its place in the table.
            if (!chordPreReadEnabled)
            {
                return;
            }

            if (midiFilePlayer == null)
            {
                return;
            }

            if (fileChordChange == null)
            {
                return;
            }

            if (!midiFilePlayer.MPTK_IsPlaying || midiFilePlayer.MPTK_IsPaused)
            {
                return;
            }

            if (chordTriggers.Count == 0)
            {
                return;
            }

            long currentTick = midiFilePlayer.MPTK_TickCurrent;

            // A backwards move, such as a loop or a seek to an earlier point, re-seeks the index
            // so later chords fire again; a forward move keeps the index, and the loop below then
            // raises every trigger passed over in one frame.
            if (currentTick < previousTick)
            {
                nextChordTriggerIndex = FindNextChordIndex(currentTick);
            }

            previousTick = currentTick;

            // Example at 480 ticks per quarter and 120 BPM: 0.12 seconds becomes 115 ticks, so at
            // tick 1000 any trigger up to tick 1115 is raised now.
            long lookAheadTick = SecondsToTicksByCurrentTempo(chordLookAheadSeconds);
            long adjustedReadTick = currentTick + lookAheadTick;

            // Raises every trigger inside the window in tick order; the index only moves forward,
            // so each trigger fires once until a rewind or reset.
            while (nextChordTriggerIndex < chordTriggers.Count &&
                   chordTriggers[nextChordTriggerIndex].tick <= adjustedReadTick)
            {
                ChordTrigger trigger = chordTriggers[nextChordTriggerIndex];

                fileChordChange.Raise(trigger.chord);

                if (logChordPreRead)
                {
                    Debug.Log(
                        $"Chord PreRead -> {trigger.chord} " +
                        $"eventTick={trigger.tick}, currentTick={currentTick}, lookAheadTick={lookAheadTick}");
                }

                nextChordTriggerIndex++;
            }
        }
        
        private void BuildChordTriggerTable()
        {
            // Clearing and resetting first means a player with no events leaves an empty table,
            // and the pre-read then does nothing.
            chordTriggers.Clear();
            nextChordTriggerIndex = 0;

            List<MPTKEvent> events = midiFilePlayer.MPTK_MidiEvents;

            if (events == null || events.Count == 0)
            {
                return;
            }

            // Tick 付きのコード名マップを作る
            Dictionary<long, string> metaChordMap = new Dictionary<long, string>();

            // First pass collects chord text by tick; null, empty or whitespace-only text is
            // ignored.
            foreach (MPTKEvent midiEvent in events)
            {
                if (midiEvent.Command != MPTKCommand.MetaEvent)
                {
                    continue;
                }

                if (!AllowedMeta.Contains(midiEvent.Meta))
                {
                    continue;
                }

                string chord = midiEvent.Info?.Trim();

                if (string.IsNullOrEmpty(chord))
                {
                    continue;
                }

                // 同じtickに複数Metaがある場合は、最後に見つかったものを採用
                metaChordMap[midiEvent.Tick] = chord;
            }

            // コードチャンネルの NoteOn をコード変更トリガーとして登録
            foreach (MPTKEvent midiEvent in events)
            {
                if (midiEvent.Command != MPTKCommand.NoteOn)
                {
                    continue;
                }

                // NoteOn with velocity 0 is skipped, since MIDI treats it as a note-off.
                if (midiEvent.Velocity <= 0)
                {
                    continue;
                }

                if (midiEvent.Channel != chordChannel)
                {
                    continue;
                }

                // A chord struck as several notes on one tick adds one entry, so it is raised once.
                if (chordTriggers.Exists(trigger => trigger.tick == midiEvent.Tick))
                {
                    continue;
                }

                // A chord note needs meta text on exactly the same tick; without it only a warning
                // is logged and nothing is added.
                if (metaChordMap.TryGetValue(midiEvent.Tick, out string chord))
                {
                    chordTriggers.Add(new ChordTrigger
                    {
                        tick = midiEvent.Tick,
                        chord = chord
                    });
                }
                else
                {
                    Debug.LogWarning($"Marker note without meta text at tick={midiEvent.Tick}");
                }
            }

            // The pre-read walk and FindNextChordIndex both rely on this ascending order.
            chordTriggers.Sort((a, b) => a.tick.CompareTo(b.tick));

            if (logChordPreRead)
            {
                Debug.Log($"Chord trigger table built. Count={chordTriggers.Count}");
            }
        }
        
        /// <summary>
        /// Linear search for the first trigger at or after currentTick, so a trigger exactly on the
        /// current tick is still raised; it returns Count when all are earlier, which stops the
        /// pre-read loop at once.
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
        
        private long SecondsToTicksByCurrentTempo(float seconds)
        {
            int ticksPerQuarter = midiFilePlayer.MPTK_DeltaTicksPerQuarterNote;
            // Without a valid resolution the look-ahead falls back to 1 tick, and a non-positive
            // tempo is treated as 120.
            if (ticksPerQuarter <= 0)
            {
                return 1;
            }

            double tempo = midiFilePlayer.MPTK_Tempo;
            if (tempo <= 0)
            {
                tempo = 120;
            }

            // The formula treats tempo as quarter notes per minute; the result is at least 1 tick,
            // so even a zero look-ahead reads one tick ahead.
            long ticks = (long)Math.Round(seconds * ticksPerQuarter * tempo / 60.0);
            return Math.Max(1, ticks);
        }
        
        /// <summary>
        /// Returns the offset from baseKey to the centre of the melody's range, rounded to whole
        /// octaves, so the result is always a multiple of 12 and 0 when there are no notes; the
        /// channel comes from the parameter, which hides the field of the same name.
        /// </summary>
        public int GetDiffFromCenter(int melodyChannel, int baseKey)
        {
            var events = midiFilePlayer.MPTK_MidiEvents;
            
            if (events != null)
            {
                var noteNumbers = new List<int>();

                foreach (var midiEvent in events)
                {
                    if (midiEvent.Command == MPTKCommand.NoteOn && midiEvent.Value > 0 && midiEvent.Channel == melodyChannel)
                    {
                        noteNumbers.Add(midiEvent.Value);
                    }
                }

                if (noteNumbers.Count == 0)
                {
                    return 0;
                }

                // Midpoint of the highest and lowest pitch; the int cast below drops the .5 when
                // their sum is odd.
                var midpointNoteNo = (noteNumbers.Max() + noteNumbers.Min()) * 0.5;
                // Floored, not truncated toward zero, so a midpoint below baseKey shifts down as
                // far as one above shifts up.
                float diffValue = (float)Math.Floor(((int)midpointNoteNo - baseKey + 6) / 12.0);
                // Example: notes 60 to 84 with baseKey 60 give midpoint 72, and (72 - 60 + 6) / 12
                // = 1.5 floors to 1, so +12; a midpoint of 50 gives -4 / 12, floored to -1, so
                // -12.
                int diffFromCenter = (int)(12 * Math.Round(Math.Abs(diffValue), MidpointRounding.AwayFromZero));

                if (diffValue < 0)
                {
                    diffFromCenter *= -1;
                }

                return diffFromCenter;
            }

            return 0;
        }
        
        /// <summary>
        /// Lists each chord name once, in order of first appearance in the event list, for
        /// chord-channel NoteOns with matching meta text on their tick; notes without text are
        /// skipped silently here.
        /// </summary>
        public string[] GetDistinctChords(int chordChannel)
        {
            var events = midiFilePlayer.MPTK_MidiEvents;
            
            if (events != null)
            {
                var metaChordMap = new Dictionary<long, string>();
                var chordList = new List<string>();

                // Tick付きのMetaマップを作成
                foreach (var midiEvent in events)
                {
                    if (midiEvent.Command == MPTKCommand.MetaEvent && AllowedMeta.Contains(midiEvent.Meta))
                    {
                        string chord = midiEvent.Info?.Trim();
                        if (!string.IsNullOrEmpty(chord))
                        {
                            metaChordMap[midiEvent.Tick] = chord;
                        }
                    }
                }

                // コードチャンネルの NoteOn（tick一致判定）
                foreach (var midiEvent in events)
                {
                    if (midiEvent.Command == MPTKCommand.NoteOn && midiEvent.Velocity > 0 && midiEvent.Channel == chordChannel)
                    {
                        if (metaChordMap.TryGetValue(midiEvent.Tick, out string chord))
                        {
                            chordList.Add(chord);
                        }
                    }
                }

                return chordList.Distinct().ToArray();
            }

            return Array.Empty<string>();
        }
        
        /// <summary>
        /// 現在の再生位置から曲末までの残りを、小節/拍/tick で返す。
        /// 曲末は MPTK_TickLast を使う。
        /// 1拍 = DeltaTicksPerQuarterNote * (4 / timeSignatureDenominator)
        /// </summary>
        /// <param name="timeSignatureNumerator">例: 4/4なら 4、3/4なら 3</param>
        /// <param name="timeSignatureDenominator">例: 4/4なら 4、3/4なら 4、6/8なら 8</param>
        /// <param name="oneBasedBeat">true: 表示を 1 始まり / false: 0 始まり</param>
        /// <param name="includeTicks">true: tickも表示 / false: 小節と拍だけ表示</param>
        public string GetRemainingBarBeatTickString(int timeSignatureNumerator, int timeSignatureDenominator, bool oneBasedBeat = true, bool includeTicks = true)
        {
            if (midiFilePlayer == null)
            {
                return "残り小節: --|--" + (includeTicks ? "|---" : "");
            }

            int deltaTicksPerQuarterNote = midiFilePlayer.MPTK_DeltaTicksPerQuarterNote;
            if (deltaTicksPerQuarterNote <= 0)
            {
                return "残り小節: --|--" + (includeTicks ? "|---" : "");
            }

            long currentTick = midiFilePlayer.MPTK_TickCurrent;
            long lastTick = midiFilePlayer.MPTK_TickLast;

            // Clamped at 0 so a position past the last tick shows nothing remaining.
            long remainingTick = Math.Max(0, lastTick - currentTick);

            // 1拍のtick数
            long ticksPerBeat = (long)Math.Round(deltaTicksPerQuarterNote * (4.0 / timeSignatureDenominator));
            if (ticksPerBeat <= 0)
            {
                ticksPerBeat = 1;
            }

            // Example for 6/8 at 480 ticks per quarter: a beat is 240 ticks and a bar 1440, so
            // 3000 remaining ticks give 2 bars, 0 beats and 120 ticks, shown as 02|01|120 with
            // one-based beats; a numerator below 1 counts as 1.
            long ticksPerBar = ticksPerBeat * Math.Max(1, timeSignatureNumerator);

            long remainingBars = remainingTick / ticksPerBar;
            long tickInBar = remainingTick % ticksPerBar;

            long remainingBeats = tickInBar / ticksPerBeat;
            long remainingTicksInBeat = tickInBar % ticksPerBeat;

            long displayBeat = oneBasedBeat ? (remainingBeats + 1) : remainingBeats;

            if (includeTicks)
            {
                return $"残り小節: {remainingBars:00}|{displayBeat:00}|{remainingTicksInBeat:000}";
            }

            return $"残り小節: {remainingBars:00}|{displayBeat:00}";
        }
        
        public void SetMelodyChannel(int melodyCh)
        {
            melodyChannel = melodyCh;
        }
        
        /// <summary>
        /// Forwards melody-channel notes from each batch the player reports; a NoteOn with velocity
        /// 0 matches neither branch and raises nothing.
        /// </summary>
        private void OnMelodyMidiEvents(List<MPTKEvent> midiEvents)
        {
            foreach (MPTKEvent midiEvent in midiEvents)
            {
                if (midiEvent.Channel != melodyChannel)
                {
                    continue;
                }

                if (midiEvent.Command == MPTKCommand.NoteOn && midiEvent.Velocity > 0)
                {
                    fileNoteOn.Raise(midiEvent.Value);
                }
                else if (midiEvent.Command == MPTKCommand.NoteOff)
                {
                    fileNoteOff.Raise(midiEvent.Value);
                }
            }
        }
        
        public void SetChordChannel(int chordCh)
        {
            chordChannel = chordCh;
            // The table depends on chordChannel, so it is rebuilt; the index then moves to the
            // first trigger at or after the current tick, so chords already passed are not raised.
            BuildChordTriggerTable();
            nextChordTriggerIndex = FindNextChordIndex(midiFilePlayer.MPTK_TickCurrent);
        }

        public double GetTempo()
        {
            return midiFilePlayer.MPTK_Tempo;
        }
        
        public void ChangeTempo(double tempo)
        {
            midiFilePlayer.MPTK_Tempo = tempo;
        }
        
        public double GetDuration()
        {
            return midiFilePlayer.MPTK_Duration.TotalSeconds;
        }
        
        public void SetMidiChannelEnabled(int channel, bool isPlayable)
        {
            if (midiFilePlayer.MPTK_Channels != null)
            {
                midiFilePlayer.MPTK_Channels[channel].Enable = isPlayable;
            }
        }
        
        public bool GetIsPlaying()
        {
            return midiFilePlayer.MPTK_IsPlaying;
        }

        public bool GetIsPaused()
        {
            return midiFilePlayer.MPTK_IsPaused;
        }
        
        public void Play()
        {
            // Pre-read state is resynchronised to the current position first, since a paused song
            // resumes from there.
            previousTick = midiFilePlayer.MPTK_TickCurrent;
            nextChordTriggerIndex = FindNextChordIndex(previousTick);

            midiFilePlayer.MPTK_Play(alreadyLoaded: false);
        }

        public void Pause()
        {
            midiFilePlayer.MPTK_Pause();
        }

        public void Stop()
        {
            midiFilePlayer.MPTK_Stop();

            // The pre-read restarts from the first trigger; Play sets both values from the actual
            // position again before playing.
            nextChordTriggerIndex = 0;
            previousTick = 0;
        }
    }
