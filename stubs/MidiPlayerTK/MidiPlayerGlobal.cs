// Stand-in for MidiPlayerTK's MidiPlayerGlobal: the static MIDI list (the .mid files of
// src/Resources/MidiDB ordered by file name, so DB song N is entry N-1) and the sound fonts.
// MPTK_SelectSoundFont "loads" the named sound font on a later frame: MPTK_SoundFontLoaded turns
// true, the load facts are set and OnEventPresetLoaded fires. Cleared on each new run (Engine.Reset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Internal;

namespace MidiPlayerTK
{
    /// <summary>The loaded sound font.</summary>
    public class ImSoundFont
    {
        public string SoundFontName;
    }

    public class MidiPlayerGlobal : MonoBehaviour
    {
        /// <summary>The sound fonts of the app, with their preset and sample counts.</summary>
        private static readonly (string name, int presets, int waves)[] SoundFonts =
        {
            ("GeneralUser GS v1.471", 261, 864),
            ("MuseScore_General", 128, 562),
        };

        private static List<MPTKListItem> _listMidi;
        private static List<string> _listSoundFont;
        private static int _selectFrame;
        private static string _selecting;

        public static UnityEvent OnEventPresetLoaded;
        public static ImSoundFont ImSFCurrent;
        public static bool MPTK_SoundFontLoaded;
        public static TimeSpan MPTK_TimeToLoadSoundFont;
        public static TimeSpan MPTK_TimeToLoadWave;
        public static int MPTK_CountPresetLoaded;
        public static int MPTK_CountWaveLoaded;

        static MidiPlayerGlobal()
        {
            Clear();
            Engine.ResetHooks += Clear;
        }

        private static void Clear()
        {
            _listMidi = null;
            _listSoundFont = null;
            _selecting = null;
            OnEventPresetLoaded = new UnityEvent();
            ImSFCurrent = null;
            MPTK_SoundFontLoaded = false;
            MPTK_TimeToLoadSoundFont = TimeSpan.Zero;
            MPTK_TimeToLoadWave = TimeSpan.Zero;
            MPTK_CountPresetLoaded = 0;
            MPTK_CountWaveLoaded = 0;
        }

        /// <summary>The internal MIDI list: the .mid files of Resources/MidiDB by file name.</summary>
        public static List<MPTKListItem> MPTK_ListMidi
        {
            get
            {
                if (_listMidi != null) return _listMidi;
                string folder = Path.Combine(Application.dataPath, "Resources", "MidiDB");
                var files = Directory.Exists(folder)
                    ? Directory.GetFiles(folder).Where(f => f.EndsWith(".mid", StringComparison.OrdinalIgnoreCase))
                        .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToList()
                    : new List<string>();
                _listMidi = files.Select((f, i) => new MPTKListItem { Index = i, Label = Path.GetFileNameWithoutExtension(f), Path = f }).ToList();
                return _listMidi;
            }
        }

        public static List<string> MPTK_ListSoundFont => _listSoundFont ?? (_listSoundFont = SoundFonts.Select(s => s.name).ToList());

        /// <summary>Loads the sound font; OnEventPresetLoaded fires when it is ready, on a later frame.</summary>
        public static void MPTK_SelectSoundFont(string name, bool restartPlayer = true)
        {
            if (!SoundFonts.Any(s => s.name == name))
            {
                Debug.LogWarning($"MidiPlayerGlobal - SoundFont '{name}' not found");
                return;
            }
            MPTK_SoundFontLoaded = false;
            if (_selecting == null) Engine.OnFrame += LoadOnLaterFrame;
            _selecting = name;
            _selectFrame = Time.frameCount;
        }

        private static void LoadOnLaterFrame()
        {
            if (_selecting == null) { Engine.OnFrame -= LoadOnLaterFrame; return; }
            if (Time.frameCount <= _selectFrame) return;
            Engine.OnFrame -= LoadOnLaterFrame;
            var sf = SoundFonts.First(s => s.name == _selecting);
            _selecting = null;
            ImSFCurrent = new ImSoundFont { SoundFontName = sf.name };
            MPTK_TimeToLoadSoundFont = TimeSpan.FromSeconds((Time.frameCount - _selectFrame) * Engine.FrameTime);
            MPTK_TimeToLoadWave = TimeSpan.Zero;
            MPTK_CountPresetLoaded = sf.presets;
            MPTK_CountWaveLoaded = sf.waves;
            MPTK_SoundFontLoaded = true;
            OnEventPresetLoaded.Invoke();
        }
    }
}
