using UnityEngine;

namespace AudioManager
{
    /// <summary>
    /// Holds one clip and its play settings on an object, to be played through a manager by a
    /// subclass (SEAssistant plays through SEManager).
    /// </summary>
    public abstract class AudioAssistant : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] protected AudioClip _audioClip;

        /// <summary>
        /// Multiplies the manager's base volume, 0..1.
        /// </summary>
        [Header("Parameter")]
        [SerializeField, Range(0f, 1f)] protected float _volumeRate = 1f;
        /// <summary>
        /// Seconds before the clip starts.
        /// </summary>
        [SerializeField] protected float _delay;
        [SerializeField] protected float _pitch = 1f;
        /// <summary>
        /// 0 plays at full volume at once; above 0 the volume rises from 0 over this many seconds.
        /// </summary>
        [SerializeField] protected float _fadeInDuration;

        /// <summary>
        /// Whether the clip repeats. A subclass with its own serialized flag hides this one.
        /// </summary>
        public bool IsLoop { get; set; }

        /// <summary>
        /// 設定されたAudioClipを再生する
        /// </summary>
        public abstract void Play();
    }
}
