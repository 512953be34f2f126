// Stand-in for Unity's audio (a device): sources and clips play nothing but say so in the log,
// output data is silence, and the mixer keeps its parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }

    /// <summary>A clip with a name and a length; it holds no samples.</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A blank placeholder clip standing for a missing sound file.</summary>
        public static AudioClip Blank(string name, float length = 1f) => new AudioClip { name = name, length = length };
    }

    /// <summary>
    /// Plays nothing: Play and PlayOneShot log one line "Audio play NAME" naming the clip, and the
    /// playhead advances with the loop's time while playing.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private bool _playing, _paused;
        private float _startAt, _time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying { get { Advance(); return _playing && !_paused; } }

        private void Advance()
        {
            if (!_playing || _paused || clip == null) return;
            if (Time.time < _startAt) { _time = 0f; return; }
            _time = (Time.time - _startAt) * pitch;
            if (_time < clip.length) return;
            if (loop && clip.length > 0f) _time %= clip.length;
            else { _playing = false; _time = 0f; }
        }

        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            _playing = true; _paused = false;
            _startAt = Time.time + delay; _time = 0f;
            Debug.Log("Audio play " + clip.name);
        }
        public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            Debug.Log("Audio play " + oneShot.name);
        }
        public void Stop() { _playing = false; _paused = false; _time = 0f; }

        /// <summary>Silence: nothing is ever mixed.</summary>
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer group: a named bus of its mixer.</summary>
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    /// <summary>
    /// A mixer: exposed parameters kept by name (SetFloat/GetFloat agree) and groups found by
    /// path. "Master" exists from the start; the other groups are added by the scene that sets
    /// the mixer up (AddGroup) or made on first lookup.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _params = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        public AudioMixer() : this("AudioMixer") { }
        public AudioMixer(string name, params string[] groupNames)
        {
            this.name = name;
            AddGroup("Master");
            foreach (var g in groupNames) AddGroup(g);
        }

        public AudioMixerGroup AddGroup(string groupName)
        {
            var g = _groups.FirstOrDefault(x => x.name == groupName);
            if (g != null) return g;
            g = new AudioMixerGroup { name = groupName, audioMixer = this };
            _groups.Add(g);
            return g;
        }

        /// <summary>Groups whose name or path ("Master/BGM") contains the sub-path; a missing group is made under Master.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = _groups.Where(g => PathOf(g).IndexOf(subPath ?? "", StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            return found.Length > 0 ? found : new[] { AddGroup(subPath) };
        }
        private static string PathOf(AudioMixerGroup g) => g.name == "Master" ? "Master" : "Master/" + g.name;

        public bool SetFloat(string name, float value) { _params[name] = value; return true; }
        public bool GetFloat(string name, out float value)
        {
            if (_params.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }
    }
}
