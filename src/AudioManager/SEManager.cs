using System;
using System.Collections.Generic;
using UnityEngine;

namespace AudioManager
{
    /// <summary>
    /// Plays sound effects on a pool of AudioSources on its own object (named "SEManager", where
    /// VolumeController routes them to the mixer's SE group). Clips are loaded by their Resources
    /// path (see SEPath) and cached as cacheType says.
    /// </summary>
    public class SEManager : SingletonMonoBehaviour<SEManager>
    {
        /// <summary>
        /// How many sounds can overlap. Sources already on the object count toward it.
        /// </summary>
        [Header("Parameter")]
        [SerializeField] private int audioSourceCount = 8;
        /// <summary>
        /// Volume of every SE before its own volumeRate; the user's level is set on the mixer.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float baseVolume = 1f;
        [SerializeField] private AudioCacheType cacheType = AudioCacheType.Used;

        /// <summary>
        /// Float steps of 1/60 s add up to a hair under one second after 60 frames; this much is
        /// treated as done, so a fade of 1 s ends on frame 60.
        /// </summary>
        private const float TimeEpsilon = 0.0001f;

        private Channel[] _channels = Array.Empty<Channel>();
        private AudioClipCache _clips;
        /// <summary>
        /// Counts plays, so the channel started longest ago can be taken when all are busy.
        /// </summary>
        private long _playCount;

        /// <summary>
        /// One source and what is waiting on it.
        /// </summary>
        private class Channel
        {
            public AudioSource source;
            public long order;
            public float volume;
            public Action callback;
            public float fadeTime;
            public float fadeDuration;
        }

        #region Init

        protected override void Init()
        {
            base.Init();

            // Sources placed on the object are used first; the rest are added here, before any
            // Start, so VolumeController's JointAudioMixer routes all of them.
            var sources = new List<AudioSource>(GetComponents<AudioSource>());
            var group = sources.Count > 0 ? sources[0].outputAudioMixerGroup : null;
            while (sources.Count < audioSourceCount)
            {
                var added = gameObject.AddComponent<AudioSource>();
                added.outputAudioMixerGroup = group;
                sources.Add(added);
            }

            _channels = new Channel[sources.Count];
            for (var i = 0; i < sources.Count; i++)
            {
                sources[i].playOnAwake = false;
                sources[i].loop = false;
                _channels[i] = new Channel { source = sources[i] };
            }

            _clips = new AudioClipCache(cacheType, typeof(SEPath));
        }

        #endregion

        #region Play

        /// <summary>
        /// Resourcesのパスで指定したSEを再生する
        /// </summary>
        /// <param name="audioPath">拡張子なしのパス（SEPath）</param>
        /// <param name="volumeRate">音量の倍率（0～1）</param>
        /// <param name="delay">再生までの秒数</param>
        /// <param name="pitch">ピッチ</param>
        /// <param name="isLoop">ループするか</param>
        /// <param name="callback">再生が終わった時に呼ばれる</param>
        public void Play(string audioPath, float volumeRate = 1f, float delay = 0f, float pitch = 1f, bool isLoop = false, Action callback = null)
        {
            var audioClip = _clips.Load(audioPath);
            if (audioClip == null)
            {
                // The callback still runs so waiting callers continue.
                Debug.LogError($"SE \"{audioPath}\" is not found");
                callback?.Invoke();
                return;
            }

            Play(audioClip, volumeRate, delay, pitch, isLoop, callback);
        }

        /// <summary>
        /// AudioClipを指定してSEを再生する
        /// </summary>
        public void Play(AudioClip audioClip, float volumeRate = 1f, float delay = 0f, float pitch = 1f, bool isLoop = false, Action callback = null)
        {
            if (audioClip == null)
            {
                Debug.LogError("SE AudioClip is null");
                callback?.Invoke();
                return;
            }

            var channel = GetFreeChannel();
            if (channel == null)
            {
                callback?.Invoke();
                return;
            }

            // A channel taken while busy drops its old sound; its callback runs now.
            var replaced = channel.callback;
            channel.callback = null;
            channel.source.Stop();
            replaced?.Invoke();

            channel.order = ++_playCount;
            channel.volume = baseVolume * Mathf.Clamp01(volumeRate);
            channel.fadeTime = 0f;
            channel.fadeDuration = 0f;
            channel.callback = callback;

            var source = channel.source;
            source.clip = audioClip;
            source.volume = channel.volume;
            source.pitch = pitch;
            source.loop = isLoop;
            if (delay > 0f)
            {
                source.PlayDelayed(delay);
            }
            else
            {
                source.Play();
            }
        }

        /// <summary>
        /// 再生中のSEをフェードインさせる（クリップ名で指定）
        /// </summary>
        /// <param name="audioName">AudioClipの名前</param>
        /// <param name="duration">フェード時間（秒）</param>
        public void FadeIn(string audioName, float duration)
        {
            // The latest play of that clip is the one faded.
            Channel target = null;
            foreach (var channel in _channels)
            {
                var source = channel.source;
                if (!source || source.clip == null || source.clip.name != audioName || !source.isPlaying) continue;
                if (target == null || channel.order > target.order) target = channel;
            }

            if (target == null)
            {
                Debug.LogWarning($"SE \"{audioName}\" is not playing");
                return;
            }

            if (duration <= 0f)
            {
                target.source.volume = target.volume;
                return;
            }

            target.fadeTime = 0f;
            target.fadeDuration = duration;
            target.source.volume = 0f;
        }

        #endregion

        private void Update()
        {
            foreach (var channel in _channels)
            {
                var source = channel.source;
                if (!source) continue;

                // Unscaled, so fades go on while the game is paused.
                if (channel.fadeDuration > 0f)
                {
                    channel.fadeTime += Time.unscaledDeltaTime;
                    var rate = channel.fadeTime >= channel.fadeDuration - TimeEpsilon ? 1f : channel.fadeTime / channel.fadeDuration;
                    source.volume = channel.volume * rate;
                    if (rate >= 1f) channel.fadeDuration = 0f;
                }

                // The callback runs once, on the first frame the source has stopped.
                if (channel.callback != null && !source.isPlaying)
                {
                    var callback = channel.callback;
                    channel.callback = null;
                    callback();
                }
            }
        }

        /// <summary>
        /// Idle channel first; if all are busy, the one started longest ago.
        /// </summary>
        private Channel GetFreeChannel()
        {
            Channel oldest = null;
            foreach (var channel in _channels)
            {
                if (!channel.source) continue;
                if (!channel.source.isPlaying) return channel;
                if (oldest == null || channel.order < oldest.order) oldest = channel;
            }

            if (oldest == null)
            {
                Debug.LogError("SEManager has no AudioSource");
            }

            return oldest;
        }
    }
}
