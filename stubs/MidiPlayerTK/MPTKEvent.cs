// Stand-in for MidiPlayerTK's MIDI event types: MPTKEvent with its command, meta and controller
// kinds, the end-of-play reasons, the list items of the MIDI DB and the players' UnityEvents.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace MidiPlayerTK
{
    public enum MPTKCommand
    {
        NoteOff = 0x80,
        NoteOn = 0x90,
        KeyAfterTouch = 0xA0,
        ControlChange = 0xB0,
        PatchChange = 0xC0,
        ChannelAfterTouch = 0xD0,
        PitchWheelChange = 0xE0,
        MetaEvent = 0xFF,
    }

    public enum MPTKMeta
    {
        SequenceNumber = 0x00,
        TextEvent = 0x01,
        Copyright = 0x02,
        SequenceTrackName = 0x03,
        TrackInstrumentName = 0x04,
        Lyric = 0x05,
        Marker = 0x06,
        CuePoint = 0x07,
        ProgramName = 0x08,
        DeviceName = 0x09,
        MidiChannel = 0x20,
        MidiPort = 0x21,
        EndTrack = 0x2F,
        SetTempo = 0x51,
        SmpteOffset = 0x54,
        TimeSignature = 0x58,
        KeySignature = 0x59,
        SequencerSpecific = 0x7F,
    }

    public enum MPTKController
    {
        BankSelect = 0,
        ModWheel = 1,
        BreathController = 2,
        FootController = 4,
        VOLUME_MSB = 7,
        Pan = 10,
        Expression = 11,
        Sustain = 64,
        AllSoundOff = 120,
        ResetAllControllers = 121,
        AllNotesOff = 123,
    }

    /// <summary>Why a MIDI stopped playing, given with OnEventEndPlayMidi.</summary>
    public enum EventEndMidiEnum { MidiEnd, ApiStop, Replay, Next, Previous, MidiErr, Loop }

    /// <summary>One MIDI event: read from a file by the file players, or sent to the stream player.</summary>
    public class MPTKEvent
    {
        /// <summary>Position in ticks from the start of the MIDI.</summary>
        public long Tick;
        public MPTKCommand Command = MPTKCommand.NoteOn;
        /// <summary>0 to 15.</summary>
        public int Channel;
        /// <summary>Note number, patch, controller value, pitch wheel (0-16383) or tempo (microseconds a quarter).</summary>
        public int Value;
        public int Velocity = 127;
        /// <summary>Note length in milliseconds; -1 sounds until stopped.</summary>
        public long Duration = -1;
        /// <summary>Milliseconds to wait before the stream player sounds the event.</summary>
        public long Delay;
        public MPTKController Controller;
        public MPTKMeta Meta;
        /// <summary>The text of a text, lyric, marker or cue meta event.</summary>
        public string Info;

        public override string ToString()
        {
            switch (Command)
            {
                case MPTKCommand.NoteOn: return $"NoteOn ch{Channel} note{Value} vel{Velocity} tick{Tick} dur{Duration}";
                case MPTKCommand.NoteOff: return $"NoteOff ch{Channel} note{Value} tick{Tick}";
                case MPTKCommand.ControlChange: return $"ControlChange ch{Channel} {Controller} {Value} tick{Tick}";
                case MPTKCommand.MetaEvent: return $"Meta {Meta} '{Info}' {Value} tick{Tick}";
                default: return $"{Command} ch{Channel} {Value} tick{Tick}";
            }
        }
    }

    /// <summary>An entry of MidiPlayerGlobal.MPTK_ListMidi.</summary>
    public class MPTKListItem
    {
        public int Index;
        public string Label;
        internal string Path;
    }

    [Serializable] public class EventStartMidiClass : UnityEvent<string> { }
    [Serializable] public class EventNotesMidiClass : UnityEvent<List<MPTKEvent>> { }
    [Serializable] public class EventEndMidiClass : UnityEvent<string, EventEndMidiEnum> { }
}
