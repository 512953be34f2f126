/*
 * Runs the saved-data list panel for the chord sequencer: it opens the panel, tracks which saved
 * name is selected, and loads, deletes or renames that save through ChordSequencerDirector. Init
 * stores the names, attaches panel handlers and shows the cover panel. When the cover has shown,
 * the list panel opens, which makes the panel interactive and fills the recycler view. Hiding the
 * list panel hides the cover again. While the delete-confirm overlay exists, every list and button
 * click is ignored and the panel's CanvasGroup stays non-interactive. OnDisable closes the overlay
 * and detaches the handlers, so Init has to run again to rewire the panels.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FM;
using ChordSequencer;
using NameManager;
using Panels;

/// <summary>
/// Awake fetches the CanvasGroup with GetComponent, and RequireComponent makes sure that component
/// is always on the object.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class DataListPanel : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private DataListRecyclerView dataListRecyclerView;
    [SerializeField] private Panel dataListPanel;
    [SerializeField] private Panel coverPanel;
    [SerializeField] private ChordSequencerDirector chordSequencerDirector;
    [SerializeField] private NameManager.NameManager nameManager;
    [SerializeField] private GameObject deleteConfirmPrefab;

    // cached child components
    private GameObject _deleteConfirmOverlay;
    /// <summary>
    /// Holds the name that was selected when the confirm overlay opened. OnDeleteConfirmed deletes
    /// this name, and CloseDeleteConfirm clears it.
    /// </summary>
    private string _pendingDeleteName;
    /// <summary>
    /// Starts as an empty array rather than null, so SetDataLists can run safely before Init has
    /// stored any names.
    /// </summary>
    private string[] _dataNames = Array.Empty<string>();
    private CanvasGroup _canvasGroup;

    // name of currently selected data
    private string _dataName;

    private void Awake()
    {
        // cache canvasgroup component and disable interactability.
        this._canvasGroup = this.GetComponent<CanvasGroup>();
        // The panel stays non-interactive until the list panel reports it has shown
        // (Panels_onDidShow).
        this._canvasGroup.interactable = false;
    }

    /// <summary>
    /// The recycler view gets three things: all saved names, the name currently loaded in the
    /// director, and the name the user selected here.
    /// </summary>
    public void SetDataLists()
    {
        // get list of saved data and set recyclerview
        // selectedDataName is the data currently loaded in chordSequencerDirector (pink highlight)
        this.dataListRecyclerView.SetList(this._dataNames, chordSequencerDirector.LoadedDataName, this._dataName);
    }

    // Action callback of panel open button event
    public void Init(string[] dataNames)
    {
        // A null name array is turned into an empty one, so the Contains check below and the
        // recycler view never receive null.
        this._dataNames = dataNames ?? Array.Empty<string>();

        // A selection that is missing from the new list is dropped. For example, if "A" was
        // selected and the new names are ["B"], the selection becomes null.
        if (!this._dataNames.Contains(this._dataName))
        {
            this._dataName = null;
        }
        // Old handlers are removed before new ones are added, so calling Init again does not
        // attach each handler twice.
        UnsubscribePanels();

        this.coverPanel.onDidShow += this.CoverPanel_onDidShow;
        this.dataListPanel.onDidHide += this.Panels_onDidHide;
        this.dataListPanel.onDidShow += this.Panels_onDidShow;

        // Showing the cover starts the chain: CoverPanel_onDidShow opens the list panel, and
        // Panels_onDidShow then enables input and fills the list.
        this.coverPanel.SetVisible(visible: true);
    }

    private void Panels_onDidShow(Panel panel)
    {
        // enable interactability when dataListPanel open.
        this._canvasGroup.interactable = true;
        SetDataLists();
    }

    private void Panels_onDidHide(Panel panel)
    {
        // disable cover panel when dataListPanel close.
        this.coverPanel.SetVisible(visible: false);
    }

    private void CoverPanel_onDidShow(Panel panel)
    {
        // open dataListPanel when coverPanel open.
        this.dataListPanel.SetVisible(visible: true);
    }

    /// <summary>
    /// Row clicks only change the selection. Nothing is loaded until a button is pressed.
    /// </summary>
    public void OnDataListClicked(string dataName)
    {
        // The selection cannot change while a delete confirmation is open.
        if (this._deleteConfirmOverlay != null)
        {
            return;
        }
        this._dataName = dataName;
    }

    // Action callback of button event
    public void OnButtonClicked(Button button)
    {
        // Every button is blocked while the delete overlay is open, including Close.
        if (this._deleteConfirmOverlay != null)
        {
            return;
        }

        // Close does not need a selection. It turns off input before hiding the list panel, and
        // the hide handler then hides the cover.
        if (button.name == "CloseButton")
        {
            AudioManager.SEManager.Instance.Play("SE/Cancel4");
            this._canvasGroup.interactable = false;
            this.dataListPanel.SetVisible(visible: false);
            return;
        }

        // Load, Delete and Rename all act on the selected name, so they do nothing when no name is
        // selected.
        if (string.IsNullOrEmpty(this._dataName))
        {
            return;
        }

        try {
            // If the selected name is no longer a key in the save file, the list is reloaded
            // instead. That reload also clears the stale selection.
            if (!ES3.KeyExists(this._dataName, "SaveData/ChordSequencer.es3"))
            {
                RefreshList();
                return;
            }

            switch (button.name)
            {
                case "LoadButton":
                    // load data through chordSequencerDirector
                    AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
                    this.chordSequencerDirector.OnDataLoaded(this._dataName);
                    // The list is redrawn so its loaded-data highlight moves to the newly loaded
                    // name.
                    SetDataLists();
                    break;
                case "DeleteButton":
                    // delete currently selected data
                    AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
                    OpenDeleteConfirm();
                    break;
                case "RenameButton":
                    // The name is captured now because the rename callback runs later, when
                    // _dataName may already point at a different entry.
                    string originalName = this._dataName;
                    // The existing names exclude the original name, so keeping the current name
                    // does not show up as a clash.
                    var existingNames = ChordSequencerDirector.GetSavedDataNames()
                        .Where(name => name != originalName)
                        .ToList();

                    this.nameManager.Open(originalName, existingNames, (newName) =>
                    {
                        // The callback runs after OnButtonClicked has already returned, outside
                        // the outer try, so it catches its own errors and reports success as true
                        // or false.
                        try
                        {
                            this.chordSequencerDirector.RenameSavedData(originalName, newName);
                            this._dataName = newName;
                            RefreshList();
                            return true;
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning($"Could not rename saved data: {e.Message}");
                            return false;
                        }
                    });
                    return;
            }
        } catch (Exception e) {
            Debug.LogWarning($"Could not update saved data: {e.Message}");
        }
    }

    private void OpenDeleteConfirm()
    {
        // The target is captured before the overlay is built, so the confirmation always refers to
        // this name.
        this._pendingDeleteName = this._dataName;

        // open delete confirm
        this._deleteConfirmOverlay = new GameObject("DataDeleteConfirmOverlay", typeof(RectTransform), typeof(Image), typeof(CanvasGroup))
        {
            layer = this.gameObject.layer,
        };

        // fit overlay to parent canvasgroup (blackout background outside delete confirm panel)
        var overlayRt = (RectTransform)this._deleteConfirmOverlay.transform;
        // Passing false to SetParent keeps the local layout. Anchors from 0 to 1 with zero offsets
        // stretch the overlay over this panel's whole rect.
        overlayRt.SetParent(this.transform, false);
        overlayRt.anchorMin = Vector2.zero;
        overlayRt.anchorMax = Vector2.one;
        overlayRt.offsetMin = Vector2.zero;
        overlayRt.offsetMax = Vector2.zero;

        this._deleteConfirmOverlay.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
        this._deleteConfirmOverlay.GetComponent<CanvasGroup>().ignoreParentGroups = true;

        try
        {
            var confirmObject = Instantiate(this.deleteConfirmPrefab, overlayRt);
            var confirmRt = (RectTransform)confirmObject.transform;
            // Both anchors sit at the centre and the position is zero, so the dialog is centred on
            // the overlay.
            confirmRt.anchorMin = confirmRt.anchorMax = new Vector2(0.5f, 0.5f);
            confirmRt.anchoredPosition = Vector2.zero;

            confirmObject.GetComponent<DeleteConfirmPanel>().InitForData(this._pendingDeleteName, this.OnDeleteConfirmed, this.dataListRecyclerView.DataNameTextStyle);
            this._canvasGroup.interactable = false;
        }
        catch
        {
            // If building the dialog fails, the half-built overlay is removed and input restored
            // before the error is passed on to OnButtonClicked's catch.
            CloseDeleteConfirm();
            throw;
        }
    }

    private void OnDeleteConfirmed(bool confirmed)
    {
        // Ignores a callback that arrives after the overlay has already closed, for example after
        // OnDisable.
        if (this._deleteConfirmOverlay == null)
        {
            return;
        }

        // The name is read here because CloseDeleteConfirm, in the finally block, sets
        // _pendingDeleteName to null.
        string targetName = this._pendingDeleteName;
        try
        {
            if (confirmed)
            {
                AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
                this.chordSequencerDirector.DeleteSavedData(targetName);
                this._dataName = null;
                RefreshList();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Could not delete saved data: {e.Message}");
        }
        finally
        {
            // The overlay closes on confirm, on cancel and on a failed delete alike.
            CloseDeleteConfirm();
        }
    }

    private void CloseDeleteConfirm()
    {
        if (this._deleteConfirmOverlay != null)
        {
            // Destroy only takes effect at the end of the frame, so the overlay is deactivated
            // first to hide it straight away.
            this._deleteConfirmOverlay.SetActive(false);
            Destroy(this._deleteConfirmOverlay);
            this._deleteConfirmOverlay = null;
        }

        this._pendingDeleteName = null;
        // Input comes back only if this component is active and enabled. When called from
        // OnDisable, it stays off.
        this._canvasGroup.interactable = this.isActiveAndEnabled;
    }

    private void RefreshList()
    {
        // The names are reloaded from the director rather than taken from the array Init received,
        // so they match what is actually saved.
        this._dataNames = ChordSequencerDirector.GetSavedDataNames();

        if (!this._dataNames.Contains(this._dataName))
        {
            this._dataName = null;
        }

        SetDataLists();
    }

    private void UnsubscribePanels()
    {
        this.coverPanel.onDidShow -= this.CoverPanel_onDidShow;
        this.dataListPanel.onDidHide -= this.Panels_onDidHide;
        this.dataListPanel.onDidShow -= this.Panels_onDidShow;
    }

    /// <summary>
    /// Closing the overlay here keeps it from surviving while the panel is disabled.
    /// </summary>
    private void OnDisable()
    {
        CloseDeleteConfirm();
        UnsubscribePanels();
    }
}
