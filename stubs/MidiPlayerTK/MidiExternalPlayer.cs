// Stand-in for MidiPlayerTK's MidiExternalPlayer: a MidiFilePlayer whose song is a .mid file from
// outside the MIDI list, named by MPTK_MidiName as a path or a file:// URI.
using UnityEngine;

namespace MidiPlayerTK
{
    public class MidiExternalPlayer : MidiFilePlayer
    {
        private string _uri = "";

        /// <summary>Path or file:// URI of the .mid file to play.</summary>
        public override string MPTK_MidiName
        {
            get => _uri;
            set => _uri = value ?? "";
        }

        public override MidiLoad MPTK_Load()
        {
            if (string.IsNullOrEmpty(_uri))
            {
                Debug.LogWarning("MidiExternalPlayer - MPTK_MidiName is empty");
                return null;
            }
            return Use(MidiLoad.FromFile(_uri));
        }
    }
}
