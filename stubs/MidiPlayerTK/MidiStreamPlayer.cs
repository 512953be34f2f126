// Stand-in for MidiPlayerTK's MidiStreamPlayer: the synthesizer the app sends live MIDI events to.
// It is a device, so it logs each event it sounds, one Debug.Log line each:
// "MIDI NoteOn ch15 note60 vel100", "MIDI NoteOff ch15 note60", "MIDI PatchChange ch15 patch24",
// "MIDI ControlChange ch0 Expression 100", "MIDI PitchWheelChange ch0 8192".
// A note-on with Duration > 0 is released after that many milliseconds; Delay postpones the event.
using System.Collections.Generic;
using UnityEngine;

namespace MidiPlayerTK
{
    public class MidiStreamPlayer : MidiSynth
    {
        private class Voice
        {
            public MPTKEvent evt;
            public float startAt;
            public float endAt = -1f;
            public bool sounding;
        }

        private readonly List<Voice> _voices = new List<Voice>();

        private static float Now => Time.unscaledTime;

        public void MPTK_PlayEvent(MPTKEvent evt)
        {
            if (evt == null) return;
            if (evt.Delay > 0) _voices.Add(new Voice { evt = evt, startAt = Now + evt.Delay / 1000f });
            else Send(evt);
        }

        /// <summary>Releases the note of this event if it is still sounding (or still waiting for its delay).</summary>
        public void MPTK_StopEvent(MPTKEvent evt)
        {
            if (evt == null) return;
            foreach (var voice in _voices.ToArray())
            {
                if (voice.evt != evt) continue;
                _voices.Remove(voice);
                if (voice.sounding) SoundNoteOff(evt.Channel, evt.Value);
            }
        }

        private void Send(MPTKEvent evt)
        {
            switch (evt.Command)
            {
                case MPTKCommand.NoteOn:
                    if (evt.Velocity <= 0) { SoundNoteOff(evt.Channel, evt.Value); break; }
                    if (!SoundNoteOn(evt.Channel, evt.Value, evt.Velocity)) break;
                    var voice = _voices.Find(v => v.evt == evt && !v.sounding) ?? new Voice { evt = evt };
                    if (!_voices.Contains(voice)) _voices.Add(voice);
                    voice.sounding = true;
                    voice.endAt = evt.Duration > 0 ? Now + evt.Duration / 1000f : -1f;
                    break;
                case MPTKCommand.NoteOff:
                    _voices.RemoveAll(v => v.sounding && v.evt.Channel == evt.Channel && v.evt.Value == evt.Value);
                    SoundNoteOff(evt.Channel, evt.Value);
                    break;
                case MPTKCommand.PatchChange:
                    Debug.Log($"MIDI PatchChange ch{evt.Channel} patch{evt.Value}");
                    break;
                case MPTKCommand.ControlChange:
                    Debug.Log($"MIDI ControlChange ch{evt.Channel} {evt.Controller} {evt.Value}");
                    break;
                default:
                    Debug.Log($"MIDI {evt.Command} ch{evt.Channel} {evt.Value}");
                    break;
            }
        }

        public override void MPTK_ClearAllSound(bool destroyAudioSource = false)
        {
            _voices.Clear();
            base.MPTK_ClearAllSound(destroyAudioSource);
        }

        private void Update()
        {
            foreach (var voice in _voices.ToArray())
            {
                if (!voice.sounding && voice.startAt <= Now)
                {
                    _voices.Remove(voice);
                    Send(voice.evt);
                }
                else if (voice.sounding && voice.endAt >= 0f && voice.endAt <= Now)
                {
                    _voices.Remove(voice);
                    SoundNoteOff(voice.evt.Channel, voice.evt.Value);
                }
            }
        }
    }
}
