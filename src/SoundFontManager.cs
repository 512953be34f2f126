/*
 * Selects a sound font by index and, once the presets report loaded, logs load timings and counts
 * and then raises SoundFontLoad.
 */
using MidiPlayerTK;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.Serialization;

public class SoundFontManager : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField]
    private GameEvent SoundFontLoad;
    
    /// <summary>
    /// The index goes straight into MPTK_ListSoundFont, and each call adds the ready listener
    /// again.
    /// </summary>
    public void Init(int soundFontIndex)
    {
        //Soundsetが複数ある場合は、MPTK_SelectSoundFontで曲ごとに変更可能。
        MidiPlayerGlobal.MPTK_SelectSoundFont(MidiPlayerGlobal.MPTK_ListSoundFont[soundFontIndex], true);
        
        MidiPlayerGlobal.OnEventPresetLoaded.AddListener(SoundFontIsReadyEvent);
    }
    
    private void SoundFontIsReadyEvent()
    {
        Debug.LogFormat("End loading SF '{0}', MPTK is ready to play",
            MidiPlayerGlobal.ImSFCurrent.SoundFontName);
        Debug.Log($"   Time To Load SoundFont: {System.Math.Round(MidiPlayerGlobal.MPTK_TimeToLoadSoundFont.TotalSeconds, 3)} second");
        Debug.Log($"   Time To Load Samples: {System.Math.Round(MidiPlayerGlobal.MPTK_TimeToLoadWave.TotalSeconds, 3)} second");
        Debug.Log($"   Presets Loaded: {MidiPlayerGlobal.MPTK_CountPresetLoaded}");
        Debug.Log($"   Samples Loaded: {MidiPlayerGlobal.MPTK_CountWaveLoaded}");
        
        SoundFontLoad.Raise();
    }

    public bool GetIsSoundFontLoaded()
    {
        return MidiPlayerGlobal.MPTK_SoundFontLoaded;
    }
}
