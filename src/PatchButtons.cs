/*
 * Lets the user pick an instrument from child buttons. The buttons stay disabled until the sound
 * font has loaded, after which the first button is clicked to choose a starting patch. A click
 * highlights only that button and sends its patch number to the stream manager on its stream
 * channel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PatchButtons : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private Button firstPatchButton = default;
    [SerializeField] private MidiStreamManager midiStreamManager = null;

    /// <summary>
    /// Keys are button names and values are zero-based General MIDI program numbers. A button whose
    /// name is missing here makes the lookup throw.
    /// </summary>
    private static readonly Dictionary<string, int> PatchNumbers = new Dictionary<string, int>
        {
            {"Stereo Grand", 0}, {"FM Electric Piano", 5}, {"Marimba", 12}, {"Rock Organ", 18}, {"Harmonica", 22}, {"Nylon Guitar", 24},
            {"Distortion Guitar", 30}, {"Violin", 40}, {"Cello", 42}, {"Orchestral Harp", 46}, {"Concert Choir", 52}, {"Trumpet", 56},
            {"French Horns", 60}, {"Alto Sax", 65}, {"Flute", 73}, {"Square Lead", 80}
        };

    private void Start()
    {
        AllPatchButtonChangeStatus(false);
    }

    public void OnSoundFontLoaded()
    {
        AllPatchButtonChangeStatus(true);
        firstPatchButton.onClick.Invoke();
    }

    public void AllPatchButtonChangeStatus(bool isEnabled)
    {
        foreach (var childTransform in Functions.GetChildren(transform))
        {
            childTransform.GetComponent<Button>().interactable = isEnabled;
        }
    }

    /// <summary>
    /// Hides every child's image and then shows only the clicked one, which serves as the selection
    /// mark.
    /// </summary>
    private void SetPatchButtonImageEnabled(Button button)
    {
        foreach(var childTransform in Functions.GetChildren(transform))
        {
            childTransform.GetComponent<Image>().enabled = false;
        }
        button.GetComponent<Image>().enabled = true;
    }

    public void OnButtonClicked(Button button)
    {
        SetPatchButtonImageEnabled(button);
        midiStreamManager.SetPatch(PatchNumbers[button.name], midiStreamManager.streamChannel);
    }
}
