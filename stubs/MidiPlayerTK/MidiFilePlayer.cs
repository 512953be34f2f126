// Stand-in for MidiPlayerTK's MidiFilePlayer: plays a song of the internal MIDI list
// (MPTK_MidiIndex / MPTK_MidiName into MidiPlayerGlobal.MPTK_ListMidi), read with NAudio.Midi.
// Frame by frame in Update the tick moves on at MPTK_Tempo (ticks a second = tempo / 60 *
// MPTK_DeltaTicksPerQuarterNote, from scaled game time, so pausing the game (timeScale 0) holds the song); the events reached are
// sent to OnEventNotesMidi, and their notes are sounded (logged, see MidiSynth) unless the channel is
// disabled or MPTK_DirectSendToPlayer is off. OnEventStartPlayMidi fires on the first frame of
// playing, OnEventEndPlayMidi at the natural end (MidiEnd) or on MPTK_Stop (ApiStop).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MidiPlayerTK
{
    /// <summary>Loops a part of the song: reaching End goes back to Resume.</summary>
    public class MPTKInnerLoop
    {
        public bool Enabled;
        /// <summary>Tick where playing starts while the loop is enabled.</summary>
        public long Start;
        public long Resume;
        public long End;
        public bool Log;
        /// <summary>How many times it looped.</summary>
        public int Count;
    }

    public class MidiFilePlayer : MidiSynth
    {
        public bool MPTK_PlayOnStart = true;
        /// <summary>When off, events only go to OnEventNotesMidi; nothing is sounded.</summary>
        public bool MPTK_DirectSendToPlayer = true;
        /// <summary>When off, the tempo events of the file don't change MPTK_Tempo.</summary>
        public bool MPTK_EnableChangeTempo = true;
        /// <summary>Plays the song again from the start when it ends.</summary>
        public bool MPTK_MidiAutoRestart;
        public MPTKInnerLoop MPTK_InnerLoop = new MPTKInnerLoop();

        public EventStartMidiClass OnEventStartPlayMidi = new EventStartMidiClass();
        public EventNotesMidiClass OnEventNotesMidi = new EventNotesMidiClass();
        public EventEndMidiClass OnEventEndPlayMidi = new EventEndMidiClass();

        private int _midiIndex;
        private string _midiName;
        private MidiLoad _loaded;
        private double _tick;
        private int _nextEvent;
        private bool _playing;
        private bool _paused;
        private float _pauseEndAt = -1f;
        private bool _startPending;

        #region Song

        /// <summary>Index into MidiPlayerGlobal.MPTK_ListMidi.</summary>
        public int MPTK_MidiIndex
        {
            get => _midiIndex;
            set
            {
                var list = MidiPlayerGlobal.MPTK_ListMidi;
                if (value < 0 || value >= list.Count)
                {
                    Debug.LogWarning($"MidiFilePlayer - MPTK_MidiIndex {value} out of range, {list.Count} MIDI in the list");
                    return;
                }
                _midiIndex = value;
                _midiName = list[value].Label;
            }
        }

        /// <summary>Name of the song in MidiPlayerGlobal.MPTK_ListMidi (a path or URI for MidiExternalPlayer).</summary>
        public virtual string MPTK_MidiName
        {
            get
            {
                if (_midiName != null) return _midiName;
                var list = MidiPlayerGlobal.MPTK_ListMidi;
                return _midiIndex >= 0 && _midiIndex < list.Count ? list[_midiIndex].Label : "";
            }
            set
            {
                _midiName = value;
                _midiIndex = MidiPlayerGlobal.MPTK_ListMidi.FindIndex(m => m.Label == value);
                if (_midiIndex < 0) Debug.LogWarning($"MidiFilePlayer - MPTK_MidiName '{value}' not found in the MIDI list");
            }
        }

        /// <summary>Reads the song MPTK_MidiIndex names; null if it can't be read.</summary>
        public virtual MidiLoad MPTK_Load()
        {
            var list = MidiPlayerGlobal.MPTK_ListMidi;
            if (_midiIndex < 0 || _midiIndex >= list.Count)
            {
                Debug.LogWarning($"MidiFilePlayer - no MIDI at index {_midiIndex}");
                return null;
            }
            return Use(MidiLoad.FromFile(list[_midiIndex].Path));
        }

        /// <summary>Reads a .mid file from a path or file:// URI; null if it can't be read.</summary>
        public MidiLoad MPTK_Load(string uri) => Use(MidiLoad.FromFile(uri));

        /// <summary>Makes a read song the current one: its tempo and, unless playing, the start.</summary>
        protected MidiLoad Use(MidiLoad load)
        {
            if (load == null) return null;
            _loaded = load;
            MPTK_Tempo = load.MPTK_InitialTempo;
            if (!_playing) { _tick = 0; _nextEvent = 0; }
            else _nextEvent = FirstEventFrom((long)_tick);
            return load;
        }

        public List<MPTKEvent> MPTK_MidiEvents => _loaded?.MPTK_MidiEvents;
        public int MPTK_DeltaTicksPerQuarterNote => _loaded?.MPTK_DeltaTicksPerQuarterNote ?? 0;
        public long MPTK_TickLast => _loaded?.MPTK_TickLast ?? 0;
        public TimeSpan MPTK_Duration => _loaded?.MPTK_Duration ?? TimeSpan.Zero;

        #endregion

        #region Transport

        /// <summary>Beats per minute; set while playing it changes the speed at once.</summary>
        public double MPTK_Tempo { get; set; } = 120.0;
        public long MPTK_TickCurrent => (long)_tick;
        /// <summary>True from MPTK_Play until the end or MPTK_Stop, paused or not.</summary>
        public bool MPTK_IsPlaying => _playing;
        public bool MPTK_IsPaused => _playing && _paused;

        /// <summary>
        /// Plays from the start: the song loaded by MPTK_Load when alreadyLoaded, else the song
        /// MPTK_MidiIndex (MPTK_MidiName for MidiExternalPlayer) names, read again. When paused it
        /// resumes instead.
        /// </summary>
        public virtual void MPTK_Play(bool alreadyLoaded = false)
        {
            if (MPTK_IsPaused) { MPTK_UnPause(); return; }
            if (_playing) { Debug.LogWarning("MidiFilePlayer - already playing " + MPTK_MidiName); return; }
            if ((!alreadyLoaded || _loaded == null) && MPTK_Load() == null) return;
            Begin();
        }

        /// <summary>Plays a MIDI file given as bytes.</summary>
        public void MPTK_Play(byte[] data)
        {
            if (_playing) { Debug.LogWarning("MidiFilePlayer - already playing " + MPTK_MidiName); return; }
            if (Use(MidiLoad.FromBytes(data, MPTK_MidiName)) == null) return;
            Begin();
        }

        private void Begin()
        {
            _playing = true;
            _paused = false;
            _tick = MPTK_InnerLoop.Enabled ? MPTK_InnerLoop.Start : 0;
            _nextEvent = FirstEventFrom((long)_tick);
            _startPending = true;
        }

        /// <summary>Pauses; with a time in milliseconds it plays on by itself after that time.</summary>
        public void MPTK_Pause(float timeToPauseMS = -1f)
        {
            if (!_playing || _paused) return;
            _paused = true;
            _pauseEndAt = timeToPauseMS > 0 ? Time.unscaledTime + timeToPauseMS / 1000f : -1f;
        }

        public void MPTK_UnPause()
        {
            _paused = false;
            _pauseEndAt = -1f;
        }

        /// <summary>Stops, releases the sounding notes and goes back to the start.</summary>
        public void MPTK_Stop()
        {
            if (!_playing) return;
            _playing = false;
            _paused = false;
            _startPending = false;
            MPTK_ClearAllSound();
            _tick = 0;
            _nextEvent = 0;
            OnEventEndPlayMidi.Invoke(MPTK_MidiName, EventEndMidiEnum.ApiStop);
        }

        protected virtual void Start()
        {
            if (MPTK_PlayOnStart) MPTK_Play();
        }

        private void Update()
        {
            if (!_playing || _loaded == null) return;
            if (_paused)
            {
                if (_pauseEndAt < 0f || Time.unscaledTime < _pauseEndAt) return;
                MPTK_UnPause();
            }

            if (_startPending)
            {
                _startPending = false;
                OnEventStartPlayMidi.Invoke(MPTK_MidiName);
                if (!_playing || _paused) return;
            }
            else
            {
                _tick += Time.deltaTime * MPTK_Tempo / 60.0 * MPTK_DeltaTicksPerQuarterNote;
            }

            var loop = MPTK_InnerLoop;
            if (loop.Enabled && loop.End > 0 && _tick >= loop.End)
            {
                loop.Count++;
                if (loop.Log) Debug.Log($"MidiFilePlayer - inner loop {loop.Count}: tick {loop.End} to {loop.Resume}");
                _tick = loop.Resume;
                _nextEvent = FirstEventFrom(loop.Resume);
            }

            PlayEventsReached();
            if (_playing && _nextEvent >= _loaded.MPTK_MidiEvents.Count && _tick >= _loaded.MPTK_TickLast) End();
        }

        private void PlayEventsReached()
        {
            var events = _loaded.MPTK_MidiEvents;
            var reached = new List<MPTKEvent>();
            while (_nextEvent < events.Count && events[_nextEvent].Tick <= _tick)
            {
                MPTKEvent evt = events[_nextEvent++];
                reached.Add(evt);
                if (evt.Command == MPTKCommand.MetaEvent && evt.Meta == MPTKMeta.SetTempo && MPTK_EnableChangeTempo && evt.Value > 0)
                    MPTK_Tempo = 60000000.0 / evt.Value;
                if (!MPTK_DirectSendToPlayer) continue;
                if (evt.Command == MPTKCommand.NoteOn && evt.Velocity > 0) SoundNoteOn(evt.Channel, evt.Value, evt.Velocity);
                else if (evt.Command == MPTKCommand.NoteOff) SoundNoteOff(evt.Channel, evt.Value);
            }
            if (reached.Count > 0) OnEventNotesMidi.Invoke(reached);
        }

        private void End()
        {
            _playing = false;
            _paused = false;
            MPTK_ClearAllSound();
            OnEventEndPlayMidi.Invoke(MPTK_MidiName, EventEndMidiEnum.MidiEnd);
            // A listener may have started another song already.
            if (MPTK_MidiAutoRestart && !_playing && _loaded != null) Begin();
        }

        private int FirstEventFrom(long tick)
        {
            var events = _loaded?.MPTK_MidiEvents;
            if (events == null) return 0;
            int i = events.FindIndex(e => e.Tick >= tick);
            return i < 0 ? events.Count : i;
        }

        #endregion
    }
}
