/*
 * Adjusts transposition and tempo from up and down buttons. In octave-shift mode the buttons
 * change deltaKey within changeableOctaveRanges and show it as a signed label. Otherwise they
 * change keyNo within changeableKeyRanges and show it as a note name with an octave number. Every
 * key button press raises keyChange with keyNo, and each tempo change goes to the MIDI file
 * manager, the tempo label and the tempoChange event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ScriptableEvent;

public class Transpose : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private GameObject[] keys = { };
    [SerializeField] private TextMeshProUGUI[] keyValueTexts = { };
    [SerializeField] private TextMeshProUGUI bpmValueText = null;
    [SerializeField] private GameObject keyPanel = null;
    [SerializeField] private GameObject bpmPanel = null;
    [SerializeField] private MidiFileManager midiFileManager = null;
    [SerializeField] private GameEventWithInt keyChange = null;
    [SerializeField] private GameEventWithFloat tempoChange = null;
    [Header("Parameter")]
    [SerializeField] private int[] changeableKeyRanges = { 0, 127 };
    [SerializeField] private int[] changeableOctaveRanges = { -3, 3 };
    public int deltaKey = 0;
    public int keyNo = 60;
    public double tempo = 0.0;
    private readonly string[] ToneNames = {"C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"};
    private bool _isOctaveShift = true;

    /// <summary>
    /// Hides every entry in keys and then shows the one for the chosen mode, so keys needs at least
    /// two entries.
    /// </summary>
    public void SetIsOctaveShift(bool isOctaveShift)
    {
        foreach (var key in keys)
        {
            key.SetActive(false);
        }

        _isOctaveShift = isOctaveShift;
        keys[isOctaveShift ? 1 : 0].SetActive(true);
    }

    public void SetKey(int kn)
    {
        keyNo = kn;
        keyValueTexts[0].text = $"{GetToneName(keyNo)}{GetOctaveNo(keyNo)}";
    }

    public void SetBPM(float bpm)
    {
        tempo = bpm;
        ChangeTempo();
    }

    public void SetKeyPanelVisible(bool isVisible)
    {
        keyPanel.SetActive(isVisible);
    }

    public void SetBPMPanelVisible(bool isVisible)
    {
        bpmPanel.SetActive(isVisible);
    }

    #region External button delegate
    public void OnButtonClicked(Button button)
    {
        // The click sound plays for every button, even when a limit stops the value from changing.
        // ChangeKey still runs in that case and raises the event.
        AudioManager.SEManager.Instance.Play("SE/Cutter(Click)");

        switch (button.name)
        {
            case "KeyUpButton":
                if (_isOctaveShift)
                {
                    if (deltaKey < changeableOctaveRanges[1])
                    {
                        deltaKey++;
                    }
                }
                else
                {
                    if (keyNo < changeableKeyRanges[1])
                    {
                        keyNo++;
                    }
                }
                ChangeKey();
                break;
            case "KeyDownButton":
                if (_isOctaveShift)
                {
                    if (deltaKey > changeableOctaveRanges[0])
                    {
                        deltaKey--;
                    }
                }
                else
                {
                    if (keyNo > changeableKeyRanges[0])
                    {
                        keyNo--;
                    }
                }
                ChangeKey();
                break;
            case "BPMUpButton":
                // Tempo moves in steps of 1, going up only while it is below 1000 and going down
                // only while it is above 1.
                if (tempo < 1000)
                {
                    tempo += 1.0;
                    ChangeTempo();
                }

                break;
            case "BPMDownButton":
                if (tempo > 1)
                {
                    tempo -= 1.0;
                    ChangeTempo();
                }

                break;
        }
    }
    #endregion

    private void ChangeKey()
    {
        if (_isOctaveShift)
        {
            // Formats the offset with a sign: 2 becomes "+2", 0 becomes "±0", and -1 keeps its own
            // minus as "-1".
            var buttomText = deltaKey.ToString();
            if (deltaKey > 0)
            {
                buttomText = "+" + deltaKey;
            }
            else if (deltaKey == 0)
            {
                buttomText = "±0";
            }
            
            keyValueTexts[1].text = buttomText;
        }
        else
        {
            keyValueTexts[0].text = $"{GetToneName(keyNo)}{GetOctaveNo(keyNo)}";
        }

        keyChange.Raise(keyNo);
    }

    private void ChangeTempo()
    {
        midiFileManager.ChangeTempo(tempo);
        // The label shows the tempo cut to a whole number, so 120.7 shows as 120.
        bpmValueText.text = ((int)tempo).ToString();
        tempoChange.Raise((float)tempo);
    }

    private string GetToneName(int midiNote)
    {
        // Adding 12 before the second modulo also maps negative notes into 0 to 11. For example,
        // note 61 gives 1, which is C#.
        int normalizedMidiNote = ((midiNote % 12) + 12) % 12;
        return ToneNames[normalizedMidiNote];
    }

    private int GetOctaveNo(int midiNote)
    {
        // Note 60 gives 60 / 12 - 1 = 4, so together with GetToneName it reads C4.
        return (midiNote / 12) - 1;
    }
}
