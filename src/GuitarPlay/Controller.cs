/*
 * Turns Play, Pause and Stop button clicks into calls on the MIDI file manager and raises
 * playStatusChange with the matching PlayStatus as an int. Each action runs only once a sound font
 * is loaded and the current playback state permits it, so the event fires only for transitions
 * that actually happened.
 */
using UnityEngine;
using NoteDatas;
using UnityEngine.UI;
using ScriptableEvent;
using AudioManager;

namespace GuitarPlay
{
    public class Controller : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private MidiFileManager midiFileManager;
        [SerializeField] private SoundFontManager soundFontManager;
        [SerializeField] private GameEventWithInt playStatusChange;

        // Action callback of button events
        public void OnButtonClicked(Button button)
        {
            switch (button.name)
            {
                case "PlayButton":
                    // Play is accepted when playback is stopped or paused, and ignored while it is
                    // already running.
                    if (this.soundFontManager.GetIsSoundFontLoaded() && (!this.midiFileManager.GetIsPlaying() || this.midiFileManager.GetIsPaused()))
                    {
                        this.midiFileManager.Play();
                        this.playStatusChange.Raise((int)PlayStatus.Play);
                    }
                    break;
                case "PauseButton":
                    // Pause is accepted only while playback is running and not already paused.
                    if (this.soundFontManager.GetIsSoundFontLoaded() && (this.midiFileManager.GetIsPlaying() && !this.midiFileManager.GetIsPaused()))
                    {
                        this.midiFileManager.Pause();
                        this.playStatusChange.Raise((int)PlayStatus.Pause);
                    }
                    break;
                case "StopButton":
                    // Stop is accepted from either the playing or the paused state.
                    if (this.soundFontManager.GetIsSoundFontLoaded() && (this.midiFileManager.GetIsPlaying() || this.midiFileManager.GetIsPaused()))
                    {
                        this.midiFileManager.Stop();
                        this.playStatusChange.Raise((int)PlayStatus.Stop);
                    }
                    break;
            }
        }
    }
}
