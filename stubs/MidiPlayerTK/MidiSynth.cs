// Stand-in for MidiPlayerTK's MidiSynth, the synthesizer under every player: the channel table and
// the notes it sounds. It has no audio: each note it sounds or releases is one Debug.Log line,
// "MIDI NoteOn ch3 note69 vel100" / "MIDI NoteOff ch3 note69" (channels from 0).
using System.Collections.Generic;
using UnityEngine;

namespace MidiPlayerTK
{
    public class MPTKChannel
    {
        /// <summary>A disabled channel sounds no notes; its events still reach OnEventNotesMidi.</summary>
        public bool Enable = true;
    }

    public class MPTKChannels
    {
        private readonly MPTKChannel[] _channels = new MPTKChannel[16];

        public MPTKChannels()
        {
            for (int i = 0; i < _channels.Length; i++) _channels[i] = new MPTKChannel();
        }

        public MPTKChannel this[int channel] => _channels[channel];
        public int Length => _channels.Length;
    }

    public class MidiSynth : MonoBehaviour
    {
        public MPTKChannels MPTK_Channels = new MPTKChannels();
        /// <summary>Multiplies the release time of the notes (no audio here, so kept only).</summary>
        public float MPTK_ReleaseTimeMod = 1f;
        public bool MPTK_ApplyRealTimeModulator;

        /// <summary>The notes sounding now, as (channel, note).</summary>
        protected readonly List<(int channel, int note)> _sounding = new List<(int, int)>();

        /// <summary>Sounds a note unless its channel is disabled. Returns whether it sounded.</summary>
        protected bool SoundNoteOn(int channel, int note, int velocity)
        {
            if (channel >= 0 && channel < MPTK_Channels.Length && !MPTK_Channels[channel].Enable) return false;
            Debug.Log($"MIDI NoteOn ch{channel} note{note} vel{velocity}");
            _sounding.Add((channel, note));
            return true;
        }

        /// <summary>Releases a sounding note; a note that isn't sounding is ignored.</summary>
        protected void SoundNoteOff(int channel, int note)
        {
            if (!_sounding.Remove((channel, note))) return;
            Debug.Log($"MIDI NoteOff ch{channel} note{note}");
        }

        /// <summary>Releases every sounding note.</summary>
        public virtual void MPTK_ClearAllSound(bool destroyAudioSource = false)
        {
            foreach (var (channel, note) in _sounding.ToArray()) SoundNoteOff(channel, note);
        }
    }
}
