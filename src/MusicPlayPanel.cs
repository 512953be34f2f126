using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MusicPlayPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI titleText = null;
    [SerializeField] private TextMeshProUGUI copyrightText = null;
    [SerializeField] private TextMeshProUGUI playTimeText = null;
    [SerializeField] private PlayListPanel playListPanel = null;

    private MusicDBManager.MusicInfos _musicInfos;
    private int _localeNo;

    public void Init(MusicDBManager.MusicInfos musicInfos, int localeNo)
    {
        _musicInfos = musicInfos;
        _localeNo = localeNo;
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

    /// <summary>
    /// Passes the music infos and locale number stored by Init to the play list panel, so Init must
    /// run first. Any other button name is ignored.
    /// </summary>
    public void OnButtonClicked(Button button)
    {
        if (button.name == "PlayListButton")
        {
            AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
            playListPanel.Init(_musicInfos, _localeNo);
        }
    }
}
