/*
 * Toggles for melody playback, navigation lamps, sustain length and click-only play, plus slide-in
 * panels for a MIDI mixer and an on-screen keyboard, all driven from one button handler. Each
 * toggle keeps its state in a field, pushes it to a MIDI manager or raises a bool game event, and
 * swaps its button sprite, using the bool as an index where 0 is off and 1 is on. Start moves the
 * mixer panel out of view and slides the keyboard in, and Init then reapplies the four toggle
 * states. OnButtonClicked flips the matching state by button name and plays a sound chosen by the
 * new state.
 */
using System;
using DG.Tweening;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;
using KeyboardPlay;

/// <summary>
/// Set of Items
/// </summary>
public class Items : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private Button melodyButton = null;
    /// <summary>
    /// Each sprite array here is indexed by Convert.ToInt32 of its state, so it needs at least two
    /// entries: index 0 for off or hidden, index 1 for on or shown.
    /// </summary>
    [SerializeField] private Sprite[] melodyButtonImages = null;
    [SerializeField] private Button naviLampButton = null;
    [SerializeField] private Sprite[] naviLampButtonImages = null;
    [SerializeField] private Button sustainButton = null;
    [SerializeField] private Sprite[] sustainButtonImages = null;
    [SerializeField] private Button clickOnlyButton = null;
    [SerializeField] private Sprite[] clickOnlyButtonImages = null;
    [SerializeField] private Button midiMixerButton = null;
    [SerializeField] private Sprite[] midiMixerButtonImages = null;
    [SerializeField] private GameObject midiMixerMainPanel = null;
    [SerializeField] private Button keyboardButton = null;
    [SerializeField] private Sprite[] keyboardButtonImages = null;
    [SerializeField] private KeyboardPlay.Keyboard keyboard;
    [SerializeField] private MidiFileManager midiFileManager;
    [SerializeField] private MidiStreamManager midiStreamManager;
    /// <summary>
    /// Raised with the new value whenever the matching toggle is set, including from Init.
    /// </summary>
    [SerializeField] private GameEventWithBool naviLampEnable = null;
    [SerializeField] private GameEventWithBool clickOnlyPlayable = null;

    [Header("Parameter")]
    public bool isNaviLampEnable = true;
    public bool isClickOnlyPlayable = false;

    /// <summary>
    /// Channel that SetMelodyPlayable enables or disables. Set it with SetMelodyChannel before Init
    /// or a melody toggle, or channel 0 is used.
    /// </summary>
    private int _melodyChannel = 0;
    private bool _isMelodyPlayable = true;
    private bool _isSustainEnable = false;
    private bool _isMidiMixerVisible = false;
    private bool _isKeyboardVisible = true;
    /// <summary>
    /// Picked by the new state in OnButtonClicked: index 0 when a toggle switches off and index 1
    /// when it switches on. The panic button always uses index 1.
    /// </summary>
    private readonly string[] _sounds = { "SE/Cancel4", "SE/PushDesitionButton29" };
    [Header("Const")]
    private static readonly float[] SustainRanges = { 1, 10 };

    private void Start()
    {
        // Moves the mixer panel left by its own width plus the button width so it starts out of
        // view, and SetMidiMixerVisible later slides it back by the same distance. For example, a
        // 300-wide panel at x = 0 with a 50-wide button ends up at x = -350.
        if (midiMixerMainPanel != null)
        {
            var buttonWidth = midiMixerButton.GetComponent<RectTransform>().sizeDelta.x;
            var midiMixerMainPanelRectTransform = midiMixerMainPanel.GetComponent<RectTransform>();
            var midiMixerMainPanelWidth = midiMixerMainPanelRectTransform.sizeDelta.x;
            var midiMixerMainPanelPosX = midiMixerMainPanelRectTransform.anchoredPosition.x;

            midiMixerMainPanelRectTransform.anchoredPosition = new Vector2(
                midiMixerMainPanelPosX - midiMixerMainPanelWidth - buttonWidth,
                midiMixerMainPanelRectTransform.anchoredPosition.y);

            _isMidiMixerVisible = false;
            midiMixerButton.GetComponent<Image>().sprite = midiMixerButtonImages[0];
            midiMixerMainPanel.SetActive(false);
        }

        // The keyboard starts marked visible, so this slides it up from its scene position by its
        // own height.
        if (keyboard != null)
        {
            SetKeyboardVisible(_isKeyboardVisible);
        }
    }

    /// <summary>
    /// Reapplies the current melody, navigation lamp, sustain and click-only states so the manager
    /// settings, sprites and events match the fields. The mixer and keyboard are set up by Start
    /// instead.
    /// </summary>
    public void Init()
    {
        SetMelodyPlayable(_isMelodyPlayable);
        SetNaviLampEnable(isNaviLampEnable);
        SetSustainEnable(_isSustainEnable);
        SetClickOnlyPlayable(isClickOnlyPlayable);
    }
    /// <summary>
    /// Limit melody button when select My score or Playing-Scores.
    /// </summary>
    /// <param name="isVisible"></param>
    public void SetMelodyButtonVisible(bool isVisible)
    {
        melodyButton.gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// Only stores the channel, which takes effect the next time the melody state is set.
    /// </summary>
    public void SetMelodyChannel(int melodyChannel)
    {
        _melodyChannel = melodyChannel;
    }

    private void SetMelodyPlayable(bool isMelodyPlayable)
    {
        _isMelodyPlayable = isMelodyPlayable;
        midiFileManager.SetMidiChannelEnabled(_melodyChannel, isMelodyPlayable);
        melodyButton.GetComponent<Image>().sprite = melodyButtonImages[Convert.ToInt32(isMelodyPlayable)];
    }

    private void SetNaviLampEnable(bool isEnable)
    {
        isNaviLampEnable = isEnable;
        naviLampButton.GetComponent<Image>().sprite = naviLampButtonImages[Convert.ToInt32(isEnable)];
        naviLampEnable.Raise(isNaviLampEnable);
    }

    private void SetSustainEnable(bool isSustainEnable)
    {
        _isSustainEnable = isSustainEnable;
        var index = Convert.ToInt32(_isSustainEnable);
        midiStreamManager.SetSustainTime(SustainRanges[index]);
        sustainButton.GetComponent<Image>().sprite = sustainButtonImages[index];
    }

    private void SetClickOnlyPlayable(bool isPlayable)
    {
        isClickOnlyPlayable = isPlayable;
        clickOnlyButton.GetComponent<Image>().sprite = clickOnlyButtonImages[Convert.ToInt32(isPlayable)];
        clickOnlyPlayable.Raise(isClickOnlyPlayable);
    }

    /// <summary>
    /// Offsets are taken from the panel's current position, so each slide moves exactly one
    /// panel-plus-button width from where it is now. The button stays non-interactable until the
    /// tween completes, which keeps a second click from starting an overlapping slide.
    /// </summary>
    private void SetMidiMixerVisible(bool isMidiMixerVisible)
    {
        if (midiMixerMainPanel == null) return;

        var buttonWidth = midiMixerButton.GetComponent<RectTransform>().sizeDelta.x;
        var midiMixerMainPanelRectTransform = midiMixerMainPanel.GetComponent<RectTransform>();
        var midiMixerMainPanelWidth = midiMixerMainPanelRectTransform.sizeDelta.x;
        var midiMixerMainPanelPosX = midiMixerMainPanelRectTransform.anchoredPosition.x;
        
        midiMixerButton.interactable = false;

        // The state flag changes only in OnComplete, so during the one-second slide it still holds
        // the old value.
        if (isMidiMixerVisible && !_isMidiMixerVisible)
        {
            // The panel is activated before the slide so it is seen moving in. When hiding, it is
            // deactivated only after the slide ends.
            midiMixerMainPanel.SetActive(true);
            midiMixerMainPanelRectTransform
                .DOAnchorPosX(midiMixerMainPanelPosX + midiMixerMainPanelWidth + buttonWidth, 1.0f).SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    _isMidiMixerVisible = true;
                    midiMixerButton.GetComponent<Image>().sprite = midiMixerButtonImages[1];
                    midiMixerButton.interactable = true;
                });
        }
        else if (!isMidiMixerVisible && _isMidiMixerVisible)
        {
            midiMixerMainPanelRectTransform
                .DOAnchorPosX(midiMixerMainPanelPosX - midiMixerMainPanelWidth - buttonWidth, 1.0f).SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    _isMidiMixerVisible = false;
                    midiMixerButton.GetComponent<Image>().sprite = midiMixerButtonImages[0];
                    midiMixerButton.interactable = true;
                    midiMixerMainPanel.SetActive(false);
                });
        }
    }

    /// <summary>
    /// Slides the keyboard up by its height to show it, or down by its height to hide it, relative
    /// to its current position. The keyboard button stays disabled until the tween completes.
    /// </summary>
    private void SetKeyboardVisible(bool isKeyboardVisible)
    {
        if (keyboard == null) return;
        
        var keyboardRectTransform = keyboard.GetComponent<RectTransform>();
        var keyboardHeight = keyboardRectTransform.sizeDelta.y;
        var keyboardPosY = keyboardRectTransform.anchoredPosition.y;

        keyboardButton.interactable = false;

        if (isKeyboardVisible)
        {
            keyboard.gameObject.SetActive(true);
            keyboardRectTransform
                .DOAnchorPosY(keyboardPosY + keyboardHeight, 1.0f).SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    _isKeyboardVisible = true;
                    keyboardButton.GetComponent<Image>().sprite = keyboardButtonImages[1];
                    keyboardButton.interactable = true;
                });
        }
        else
        {
            keyboardRectTransform
                .DOAnchorPosY(keyboardPosY - keyboardHeight, 1.0f).SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    _isKeyboardVisible = false;
                    keyboard.gameObject.SetActive(false);
                    keyboardButton.GetComponent<Image>().sprite = keyboardButtonImages[0];
                    keyboardButton.interactable = true;
                });
        }
    }

    #region External button delegate
    /// <summary>
    /// Dispatches on the clicked button's name, so scene button names must match these cases
    /// exactly, and any other name does nothing. Each toggle plays its sound before flipping the
    /// state.
    /// </summary>
    public void OnButtonClicked(Button button)
    {
        switch (button.name)
        {
            case "MelodyButton":
                AudioManager.SEManager.Instance.Play(_sounds[Convert.ToInt32(!_isMelodyPlayable)]);
                SetMelodyPlayable(!_isMelodyPlayable);
                break;
            case "NaviLampButton":
                AudioManager.SEManager.Instance.Play(_sounds[Convert.ToInt32(!isNaviLampEnable)]);
                SetNaviLampEnable(!isNaviLampEnable);
                break;
            case "SustainButton":
                AudioManager.SEManager.Instance.Play(_sounds[Convert.ToInt32(!_isSustainEnable)]);
                SetSustainEnable(!_isSustainEnable);
                break;
            case "ClickOnlyButton":
                AudioManager.SEManager.Instance.Play(_sounds[Convert.ToInt32(!isClickOnlyPlayable)]);
                SetClickOnlyPlayable(!isClickOnlyPlayable);
                break;
            case "MidiMixerButton":
                AudioManager.SEManager.Instance.Play(_sounds[Convert.ToInt32(!_isMidiMixerVisible)]);
                SetMidiMixerVisible(!_isMidiMixerVisible);
                break;
            case "KeyboardButton":
                AudioManager.SEManager.Instance.Play(_sounds[Convert.ToInt32(!_isKeyboardVisible)]);
                SetKeyboardVisible(!_isKeyboardVisible);
                break;
            // Stops all sounding notes through the stream manager without changing any toggle.
            case "PanicButton":
                AudioManager.SEManager.Instance.Play(_sounds[1]);
                midiStreamManager.ClearAllSound();
                break;
        }
    }
    #endregion
}
