using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MusicInfoPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI titleText = null;
    [SerializeField] private TextMeshProUGUI copyrightText = null;
    [SerializeField] private TextMeshProUGUI playTimeText = null;

    private Dictionary<string, string[]> _musicInfos;

    /// <summary>
    /// Only stores the dictionary; SetInfos and SetTime write the text fields directly and never
    /// read it.
    /// </summary>
    public void Init(Dictionary<string, string[]> musicInfos)
    {
        _musicInfos = musicInfos;
    }
    
    public void SetInfos(string title, string copyright)
    {
        titleText.text = title;
        copyrightText.text = copyright;
    }

    public void SetTime(string playTime)
    {
        playTimeText.text = playTime;
    }
}
