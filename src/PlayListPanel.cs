/*
 * Controls a play list dialog shown over a cover panel. Init stores the music list, finds the
 * previously loaded entry again and wires the panel events. Once the cover has shown, the list
 * panel is shown, which enables input and fills the recycler view, and hiding the list hides the
 * cover. A tile tap sets the selected index. The load button either loads that entry at once or,
 * when chord generation is on and confirmation is requested, opens a modal overlay whose answer
 * decides the load.
 */
using FM;
using Panels;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class PlayListPanel : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private PlayListRecyclerView playListRecyclerView = null;
    [SerializeField] private Panel playListPanel = null;
    [SerializeField] private Panel coverPanel = null;
    [SerializeField] private GameEventWithInt playListLoad = null;
    [SerializeField] private Toggle chordsGenerateToggle = null;
    [SerializeField] private GameEventWithBool chordsGenerate = null;
    [SerializeField] private Button loadButton = null;
    [SerializeField] private bool confirmChordGeneration = false;
    [SerializeField] private GameObject deleteConfirmPrefab = null;

    /// <summary>
    /// Input stays off until the list panel has shown, and is turned off again while the panel
    /// hides or a confirmation is open.
    /// </summary>
    private CanvasGroup _canvasGroup = default;

    private MusicDBManager.MusicInfos _musicInfos = default;
    private int _localeNo = default;
    /// <summary>
    /// Position in _musicInfos.ids of the current selection, or -1 for none. The load button is
    /// enabled only when it is 0 or more.
    /// </summary>
    private int _playListIndex = -1;
    private GameObject _confirmOverlay = null;

    /// <summary>
    /// The loaded entry is remembered by id rather than by index, so it can be found again when
    /// Init supplies a different list.
    /// </summary>
    [SerializeField, HideInInspector]
    private int _loadedMusicId = -1;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.interactable = false;
        loadButton.interactable = false;
    }

    /// <summary>
    /// PlayLists
    /// </summary>
    public void SetPlayLists()
    {
        RestoreLoadedSelection();
        playListRecyclerView.SetList(_musicInfos, _localeNo, _playListIndex);
    }

    #region External button delegate
    public void Init(MusicDBManager.MusicInfos musicInfos, int localeNo)
    {
        CloseConfirm();
        _musicInfos = musicInfos;
        _localeNo = localeNo;

        RestoreLoadedSelection();
        // Removing the handlers before adding them keeps repeated Init calls from attaching each
        // one twice.
        UnsubscribePanels();
        coverPanel.onDidShow += CoverPanel_onDidShow;
        playListPanel.onDidHide += Panels_onDidHide;
        playListPanel.onDidShow += Panels_onDidShow;
        coverPanel.SetVisible(true);
    }

    /// <summary>
    /// Turns the remembered id into a position in the current list. For ids {7, 3, 9} and a loaded
    /// id of 3, the index becomes 1. If 3 is absent or ids is null, the index and the remembered id
    /// both reset to -1 and the load button is disabled.
    /// </summary>
    private void RestoreLoadedSelection()
    {
        _playListIndex = _loadedMusicId >= 0 && _musicInfos.ids != null
            ? System.Array.IndexOf(_musicInfos.ids, _loadedMusicId)
            : -1;
        if (_playListIndex < 0)
        {
            _loadedMusicId = -1;
        }

        loadButton.interactable = _playListIndex >= 0;
    }

    private void Panels_onDidShow(Panel panel)
    {
        _canvasGroup.interactable = true;
        SetPlayLists();
    }

    private void Panels_onDidHide(Panel panel)
    {
        CloseConfirm();
        _canvasGroup.interactable = false;
        coverPanel.SetVisible(false);
    }

    private void CoverPanel_onDidShow(Panel panel)
    {
        playListPanel.SetVisible(true);
    }

    /// <summary>
    /// Reads _musicInfos.ids.Length, so Init must have supplied a list with ids.
    /// </summary>
    public void OnPlayListClicked(int position)
    {
        if (_confirmOverlay != null)
        {
            return; // Ignore tile taps while confirm is open
        }

        _playListIndex = position >= 0 && position < _musicInfos.ids.Length ? position : -1; // Clamp out-of-range positions to no selection
        loadButton.interactable = _playListIndex >= 0;
    }

    public void OnButtonClicked(Button button)
    {
        if (_confirmOverlay != null)
        {
            return; // Ignore Close/Load while confirm is open
        }

        switch (button.name)
        {
            case "CloseButton":
                AudioManager.SEManager.Instance.Play("SE/Cancel4");
                _canvasGroup.interactable = false;
                playListPanel.SetVisible(false);
                break;
            case "LoadButton":
                if (_playListIndex < 0)
                {
                    return;
                }

                var generateChords = chordsGenerateToggle != null && chordsGenerateToggle.isOn;
                if (confirmChordGeneration && generateChords)
                {
                    OpenConfirm(_playListIndex);
                }
                else
                {
                    LoadSelection(_playListIndex, generateChords);
                }
                break;
        }
    }

    /// <summary>
    /// The event carries the list index, while the id is kept so that RestoreLoadedSelection can
    /// find the entry again later.
    /// </summary>
    private void LoadSelection(int index, bool generateChords)
    {
        AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
        var musicId = _musicInfos.ids[index];
        playListLoad.Raise(index);
        _loadedMusicId = musicId;

        // Raise chord generation after the load request
        if (generateChords && chordsGenerateToggle != null && chordsGenerate != null)
        {
            chordsGenerate.Raise(true);
        }
    }

    private void OpenConfirm(int selectedIndex)
    {
        // The overlay stretches over the whole panel with a half-transparent black image that
        // covers the list behind it.
        _confirmOverlay = new GameObject("PlayListDeleteConfirmOverlay", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
        _confirmOverlay.layer = gameObject.layer;
        var overlayRect = (RectTransform)_confirmOverlay.transform;
        overlayRect.SetParent(transform, false);
        overlayRect.anchorMin = Vector2.zero;
        overlayRect.anchorMax = Vector2.one;
        overlayRect.offsetMin = overlayRect.offsetMax = Vector2.zero;
        _confirmOverlay.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
        _confirmOverlay.GetComponent<CanvasGroup>().ignoreParentGroups = true; // keep blocking input while the parent group is not interactable

        // If creating or setting up the dialog throws, the catch removes the half-built overlay
        // before rethrowing, so clicks are not left ignored.
        try
        {
            var panel = Instantiate(deleteConfirmPrefab, overlayRect);
            var panelRect = (RectTransform)panel.transform;
            panelRect.anchorMin = panelRect.anchorMax = new Vector2(0.5f, 0.5f);
            panelRect.anchoredPosition = Vector2.zero;
            panel.GetComponent<DeleteConfirmPanel>().InitForScale(confirmed =>
            {
                // The finally block closes the overlay whether the answer was yes or no, and even
                // if loading throws.
                try
                {
                    if (confirmed)
                    {
                        LoadSelection(selectedIndex, true);
                    }
                }
                finally
                {
                    CloseConfirm();
                }
            });
            AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
            _canvasGroup.interactable = false;
        }
        catch
        {
            CloseConfirm();
            throw;
        }
    }

    /// <summary>
    /// SetActive(false) hides the overlay at once, because Destroy only removes it at the end of
    /// the frame. Input is then restored only if this component is active and the list panel is
    /// still showing.
    /// </summary>
    private void CloseConfirm()
    {
        if (_confirmOverlay != null)
        {
            _confirmOverlay.SetActive(false);
            Destroy(_confirmOverlay);
            _confirmOverlay = null;
        }

        if (_canvasGroup != null)
        {
            _canvasGroup.interactable = isActiveAndEnabled && playListPanel.isShowing;
        }
    }

    private void UnsubscribePanels()
    {
        coverPanel.onDidShow -= CoverPanel_onDidShow;
        playListPanel.onDidHide -= Panels_onDidHide;
        playListPanel.onDidShow -= Panels_onDidShow;
    }

    /// <summary>
    /// Closes any open overlay and drops the panel handlers, which Init adds again.
    /// </summary>
    private void OnDisable()
    {
        CloseConfirm();
        UnsubscribePanels();
    }
    #endregion
}
