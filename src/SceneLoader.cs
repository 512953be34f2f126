/*
 * Passes the shared Datas object to the director of a newly loaded scene and controls whether
 * dwell sliders are visible. Start subscribes to sceneLoaded. SceneLoaded gives datas to the
 * director that matches the scene name and then unsubscribes, so only the first scene load after
 * Start is handled. A scene name not listed in the switch gets no data, but still ends the
 * subscription.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using MusicSelect;
using KeyboardPlay;
using RhythmPlay;
using GuitarPlay;
using lib.FileUtility;
using Title;
using ChordSequencer;
using MultiTheremin;
using RhythmMachine;
using BarSlider;
using CircleSlider;

public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// NonSerialized keeps datas out of the scene file and the Inspector, so the Header shows no
    /// field. The object exists only at runtime.
    /// </summary>
    [System.NonSerialized]
    [Header("Parameter")]
    public Datas datas = new Datas();

    // Start is called before the first frame update
    private void Start()
    {
        // load scene callback event
        SceneManager.sceneLoaded += this.SceneLoaded;
    }

    // on scene loaded custom function
    private void SceneLoaded(Scene next, LoadSceneMode mode)
    {
        // set transfer data
        switch (next.name)
        {
            // Every case hands over the same Datas reference, so all directors share one instance
            // rather than separate copies.
            case "MusicSelectScene":
                FindAnyObjectByType<MusicSelectDirector>().datas = this.datas;
                break;
            case "KeyboardPlayScene":
                FindAnyObjectByType<KeyboardPlayDirector>().datas = this.datas;
                break;
            case "RhythmPlayScene":
                FindAnyObjectByType<RhythmPlayDirector>().datas = this.datas;
                break;
            case "GuitarPlayScene":
                FindAnyObjectByType<GuitarPlayDirector>().datas = this.datas;
                break;
            // The scene named "CodeSequencerScene" receives the data through its
            // ChordSequencerDirector.
            case "CodeSequencerScene":
                FindAnyObjectByType<ChordSequencerDirector>().datas = this.datas;
                break;
            case "MultiThereminScene":
                FindAnyObjectByType<MultiThereminDirector>().datas = this.datas;
                break;
            case "RhythmMachineScene":
                FindAnyObjectByType<RhythmMachineDirector>().datas = this.datas;
                break;
            case "TitleScene":
                FindAnyObjectByType<TitleDirector>().datas = this.datas;
                break;
        }

        // unbind scene loaded event
        SceneManager.sceneLoaded -= this.SceneLoaded;
    }

    /// <summary>
    /// The static flag controls sliders created later, and the loops below update sliders that
    /// already exist.
    /// </summary>
    public void SetDwellSliderActive(bool isActive)
    {
        // Set flag for spawning new sliders
        DwellSliderVisibility.IsActive = isActive;

        // Set visibility for currently active sliders
        var circleSliders = Object.FindObjectsByType<CircleSlider.CircleSlider>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        // Inactive sliders are included in the search, so sliders hidden earlier can be shown
        // again.
        var barSliders = Object.FindObjectsByType<BarSlider.BarSlider>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        
        // The whole GameObject of each slider is switched on or off, not just the component.
        foreach (var slider in circleSliders)
            slider.gameObject.SetActive(isActive);
            
        foreach (var slider in barSliders)
            slider.gameObject.SetActive(isActive);
    }
}
