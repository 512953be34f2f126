/*
 * Handles the toolbar buttons of the sequencer screen, choosing the action from the clicked
 * Button's GameObject name. Create and Load play a sound and open their panels, and Save opens the
 * naming dialog with a timestamped default name and the existing saved names. Delete and Edit are
 * kept from showing together by re-initialising the other panel first.
 */
using System;
using System.Linq;
using AudioManager;
using Panels;
using UnityEngine;
using UnityEngine.UI;

namespace ChordSequencer
{
    public class SequencerPanel : MonoBehaviour
    {
        [SerializeField] private CreatePanel createPanel;
        [SerializeField] private DeletePanel deletePanel;
        [SerializeField] private EditPanel editPanel;
        [SerializeField] private PlayListPanel playListPanel;
        [SerializeField] private DataListPanel dataListPanel;
        [SerializeField] private NameManager.NameManager nameManager;

        public void OnButtonClicked(Button button)
        {
            // Matching is by GameObject name, so renaming a button in the scene stops its case
            // from running, and unknown names do nothing.
            switch (button.name)
            {
                case "CreateButton":
                    SEManager.Instance.Play("SE/PushDesitionButton29");
                    createPanel.Init();
                    break;

                case "DeleteButton":
                    // When the edit panel's Panel reports it is showing, its Init is called before
                    // the delete panel's Init; the Edit case mirrors this.
                    if (editPanel.GetComponent<Panel>().isShowing)
                    {
                        editPanel.Init();
                    }

                    deletePanel.Init();
                    break;

                case "EditButton":
                    if (deletePanel.GetComponent<Panel>().isShowing)
                    {
                        deletePanel.Init();
                    }

                    editPanel.Init();
                    break;

                case "SaveButton":
                    // The format gives a 14-digit local time from year down to seconds, so default
                    // names sort by when they were made.
                    DateTime now = DateTime.Now;
                    string formatNow = now.ToString("yyyyMMddHHmmss");

                    // The existing names are passed along with the default name, so the dialog can
                    // see which names are already used.
                    nameManager.Open("Chord_" + formatNow, ChordSequencerDirector.GetSavedDataNames().ToList());
                    break;

                case "LoadButton":
                    var dataList = ChordSequencerDirector.GetSavedDataNames();

                    SEManager.Instance.Play("SE/PushDesitionButton29");
                    dataListPanel.Init(dataList);
                    break;
            }
        }
    }
}
