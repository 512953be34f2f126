using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace AudioManager
{
    /// <summary>
    /// Clips loaded by their Resources path and kept as the cache type says: None keeps nothing,
    /// Used keeps what has been played, All loads every path constant of the paths class at once.
    /// </summary>
    public class AudioClipCache
    {
        private readonly AudioCacheType _cacheType;
        private readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

        public AudioClipCache(AudioCacheType cacheType, Type paths)
        {
            _cacheType = cacheType;
            if (cacheType != AudioCacheType.All) return;

            foreach (var field in paths.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.IsLiteral && field.FieldType == typeof(string))
                {
                    Load((string)field.GetRawConstantValue());
                }
            }
        }

        public AudioClip Load(string audioPath)
        {
            if (string.IsNullOrEmpty(audioPath)) return null;
            if (_clips.TryGetValue(audioPath, out var cached) && cached != null) return cached;

            var audioClip = Resources.Load<AudioClip>(audioPath);
            if (audioClip != null && _cacheType != AudioCacheType.None)
            {
                _clips[audioPath] = audioClip;
            }

            return audioClip;
        }
    }
}
