using UnityEngine;

namespace AudioManager
{
    /// <summary>
    /// Plays one piece of background music at a time on the first AudioSource of its object (named
    /// "BGMManager", where VolumeController routes it to the mixer's BGM group). Clips are loaded
    /// by their Resources path (see BGMPath) and cached as cacheType says.
    /// </summary>
    public class BGMManager : SingletonMonoBehaviour<BGMManager>
    {
        /// <summary>
        /// Volume of the BGM before its volumeRate; the user's level is set on the mixer.
        /// </summary>
        [Header("Parameter")]
        [SerializeField, Range(0f, 1f)] private float baseVolume = 1f;
        [SerializeField] private AudioCacheType cacheType = AudioCacheType.Used;

        /// <summary>
        /// Float steps of 1/60 s add up to a hair under one second after 60 frames; this much is
        /// treated as done, so FadeOut(1) stops on frame 60.
        /// </summary>
        private const float TimeEpsilon = 0.0001f;

        private AudioSource _audioSource;
        private AudioClipCache _clips;

        private bool _isFadingOut;
        private float _fadeTime;
        private float _fadeDuration;
        private float _fadeStartVolume;

        #region Init

        protected override void Init()
        {
            base.Init();

            // A source placed on the object is used; otherwise one is added here, before any
            // Start, so VolumeController's JointAudioMixer routes it.
            _audioSource = GetComponent<AudioSource>();
            if (_audioSource == null)
            {
                _audioSource = gameObject.AddComponent<AudioSource>();
            }
            _audioSource.playOnAwake = false;

            _clips = new AudioClipCache(cacheType, typeof(BGMPath));
        }

        #endregion

        #region Play

        /// <summary>
        /// Resourcesのパスで指定したBGMを再生する（再生中のBGMは止める）
        /// </summary>
        /// <param name="audioPath">拡張子なしのパス（BGMPath）</param>
        /// <param name="volumeRate">音量の倍率（0～1）</param>
        /// <param name="delay">再生までの秒数</param>
        /// <param name="pitch">ピッチ</param>
        /// <param name="isLoop">ループするか（BGMなので既定はループ）</param>
        public void Play(string audioPath, float volumeRate = 1f, float delay = 0f, float pitch = 1f, bool isLoop = true)
        {
            var audioClip = _clips.Load(audioPath);
            if (audioClip == null)
            {
                Debug.LogError($"BGM \"{audioPath}\" is not found");
                return;
            }

            // A fade still running is dropped; the new piece starts at its own volume.
            _isFadingOut = false;

            _audioSource.Stop();
            _audioSource.clip = audioClip;
            _audioSource.volume = baseVolume * Mathf.Clamp01(volumeRate);
            _audioSource.pitch = pitch;
            _audioSource.loop = isLoop;
            if (delay > 0f)
            {
                _audioSource.PlayDelayed(delay);
            }
            else
            {
                _audioSource.Play();
            }
        }

        /// <summary>
        /// BGMが再生中か（フェードアウト中も再生中）
        /// </summary>
        public bool IsPlaying()
        {
            return _audioSource != null && _audioSource.isPlaying;
        }

        /// <summary>
        /// 再生中のBGMをフェードアウトして止める
        /// </summary>
        /// <param name="duration">フェード時間（秒）</param>
        public void FadeOut(float duration)
        {
            if (!IsPlaying()) return;

            if (duration <= 0f)
            {
                _isFadingOut = false;
                _audioSource.Stop();
                return;
            }

            // A second FadeOut starts over from the volume reached so far.
            _isFadingOut = true;
            _fadeTime = 0f;
            _fadeDuration = duration;
            _fadeStartVolume = _audioSource.volume;
        }

        #endregion

        private void Update()
        {
            if (!_isFadingOut) return;

            // Unscaled, so the fade goes on while the game is paused.
            _fadeTime += Time.unscaledDeltaTime;
            if (_fadeTime >= _fadeDuration - TimeEpsilon)
            {
                _isFadingOut = false;
                _audioSource.volume = 0f;
                _audioSource.Stop();
                return;
            }

            _audioSource.volume = _fadeStartVolume * (1f - _fadeTime / _fadeDuration);
        }
    }
}
