/*
 * Plays the inherited clip through the SE manager singleton with the inherited volume rate, delay
 * and pitch plus its own loop flag, then starts a fade-in by clip name when a fade-in duration is
 * set.
 */
using System;
using UnityEngine;

namespace AudioManager
{
    public class SEAssistant : AudioAssistant
    {
        [SerializeField] private bool _isLoop;

        public new bool IsLoop
        {
            get => _isLoop;
            set => _isLoop = value;
        }

        public override void Play()
        {
            Play(null);
        }

        public void Play(Action callback)
        {
            // Without a clip it logs a warning and still invokes the callback.
            if (_audioClip == null)
            {
                Debug.LogWarning($"{this.gameObject.name}のSEAssistantにAudioClipが設定されていません");
                callback?.Invoke();
                return;
            }

            SEManager.Instance.Play(_audioClip, _volumeRate, _delay, _pitch, _isLoop, callback);

            if (_fadeInDuration > 0)
            {
                SEManager.Instance.FadeIn(_audioClip.name, _fadeInDuration);
            }
        }
    }
}
