// Stand-in for MidiPlayerTK's MidiLoad: a .mid file read with NAudio.Midi into MPTKEvents, all
// tracks merged in tick order, with each note's Duration taken from its note-off and the file's
// tempo map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;
using UnityEngine;

namespace MidiPlayerTK
{
    public class MidiLoad
    {
        public string MPTK_MidiName { get; private set; }
        public List<MPTKEvent> MPTK_MidiEvents { get; private set; }
        public int MPTK_DeltaTicksPerQuarterNote { get; private set; }
        public long MPTK_TickLast { get; private set; }
        /// <summary>Beats per minute of the first tempo event, 120 without one.</summary>
        public double MPTK_InitialTempo { get; private set; }
        public TimeSpan MPTK_Duration { get; private set; }

        /// <summary>A file path or a file:// URI; null (with an error logged) if it can't be read.</summary>
        public static MidiLoad FromFile(string pathOrUri)
        {
            string path = pathOrUri ?? "";
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = path.Substring("file://".Length);
            if (!File.Exists(path))
            {
                Debug.LogError("MIDI file not found: " + pathOrUri);
                return null;
            }
            return FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
        }

        public static MidiLoad FromBytes(byte[] data, string name)
        {
            try
            {
                return Read(new MidiFile(new MemoryStream(data), false), name);
            }
            catch (Exception e)
            {
                Debug.LogError($"MIDI read error '{name}': {e.Message}");
                return null;
            }
        }

        private static MidiLoad Read(MidiFile file, string name)
        {
            var events = new List<MPTKEvent>();
            var offTicks = new Dictionary<MPTKEvent, long>();
            long tickLast = 0;
            for (int track = 0; track < file.Tracks; track++)
            {
                foreach (MidiEvent e in file.Events[track])
                {
                    tickLast = Math.Max(tickLast, e.AbsoluteTime);
                    MPTKEvent evt = Convert(e);
                    if (evt == null) continue;
                    events.Add(evt);
                    if (e is NoteOnEvent on && evt.Command == MPTKCommand.NoteOn && on.OffEvent != null)
                        offTicks[evt] = on.OffEvent.AbsoluteTime;
                }
            }
            // OrderBy is stable: events of one tick keep their track order, and their order in the track.
            events = events.OrderBy(e => e.Tick).ToList();

            var tempos = events.Where(e => e.Command == MPTKCommand.MetaEvent && e.Meta == MPTKMeta.SetTempo && e.Value > 0).ToList();
            int dtpq = file.DeltaTicksPerQuarterNote;
            Func<long, double> msAt = tick => TickToMs(tick, tempos, dtpq);
            foreach (var pair in offTicks)
                pair.Key.Duration = (long)Math.Round(msAt(pair.Value) - msAt(pair.Key.Tick));

            return new MidiLoad
            {
                MPTK_MidiName = name,
                MPTK_MidiEvents = events,
                MPTK_DeltaTicksPerQuarterNote = dtpq,
                MPTK_TickLast = tickLast,
                MPTK_InitialTempo = tempos.Count > 0 ? 60000000.0 / tempos[0].Value : 120.0,
                MPTK_Duration = TimeSpan.FromMilliseconds(msAt(tickLast)),
            };
        }

        /// <summary>Milliseconds from the start to the tick, through the tempo changes before it.</summary>
        private static double TickToMs(long tick, List<MPTKEvent> tempos, int dtpq)
        {
            double ms = 0, usPerQuarter = 500000;
            long from = 0;
            foreach (var t in tempos)
            {
                if (t.Tick >= tick) break;
                ms += (t.Tick - from) * usPerQuarter / 1000.0 / dtpq;
                from = t.Tick;
                usPerQuarter = t.Value;
            }
            return ms + (tick - from) * usPerQuarter / 1000.0 / dtpq;
        }

        private static MPTKEvent Convert(MidiEvent e)
        {
            var evt = new MPTKEvent { Tick = e.AbsoluteTime, Channel = e.Channel - 1, Duration = -1 };
            switch (e)
            {
                case NoteOnEvent on when on.CommandCode == MidiCommandCode.NoteOn && on.Velocity > 0:
                    evt.Command = MPTKCommand.NoteOn; evt.Value = on.NoteNumber; evt.Velocity = on.Velocity;
                    return evt;
                case NoteEvent n when n.CommandCode == MidiCommandCode.NoteOn || n.CommandCode == MidiCommandCode.NoteOff:
                    // A note-on of velocity 0 is a note-off.
                    evt.Command = MPTKCommand.NoteOff; evt.Value = n.NoteNumber; evt.Velocity = 0;
                    return evt;
                case NoteEvent touch when touch.CommandCode == MidiCommandCode.KeyAfterTouch:
                    evt.Command = MPTKCommand.KeyAfterTouch; evt.Value = touch.NoteNumber; evt.Velocity = touch.Velocity;
                    return evt;
                case PatchChangeEvent p:
                    evt.Command = MPTKCommand.PatchChange; evt.Value = p.Patch;
                    return evt;
                case ControlChangeEvent c:
                    evt.Command = MPTKCommand.ControlChange; evt.Controller = (MPTKController)(int)c.Controller; evt.Value = c.ControllerValue;
                    return evt;
                case PitchWheelChangeEvent w:
                    evt.Command = MPTKCommand.PitchWheelChange; evt.Value = w.Pitch;
                    return evt;
                case ChannelAfterTouchEvent a:
                    evt.Command = MPTKCommand.ChannelAfterTouch; evt.Value = a.AfterTouchPressure;
                    return evt;
                case MetaEvent m:
                    // End-of-track marks are dropped, as the player does by default.
                    if (m.MetaEventType == MetaEventType.EndTrack) return null;
                    evt.Command = MPTKCommand.MetaEvent; evt.Channel = 0;
                    evt.Meta = (MPTKMeta)(int)m.MetaEventType;
                    if (m is TextEvent text) evt.Info = text.Text;
                    else if (m is TempoEvent tempo) { evt.Value = tempo.MicrosecondsPerQuarterNote; evt.Info = $"{tempo.Tempo:0.##} bpm"; }
                    else if (m is TimeSignatureEvent sig) { evt.Value = sig.Numerator; evt.Info = $"{sig.Numerator}/{1 << sig.Denominator}"; }
                    else if (m is KeySignatureEvent key) { evt.Value = key.SharpsFlats; }
                    return evt;
                default:
                    return null;
            }
        }
    }
}
