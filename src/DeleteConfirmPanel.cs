using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AudioManager;
using FM;

/// <summary>
/// はい/いいえの確認ダイアログ（プレハブ）。Init系の関数で質問を決め、答えを呼び出し元に返す。
/// The owner closes it: it destroys the dialog, or the overlay holding it, when it gets the
/// answer. Only the first answer counts.
/// </summary>
public class DeleteConfirmPanel : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private TextMeshProUGUI messageText;
    /// <summary>
    /// Shows what the question is about: the chord or the data name. Empty for a scale.
    /// </summary>
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;

    [Header("Parameter")]
    // Each pair follows the Locale order: Jp first, then En.
    [SerializeField] private string[] chordMessages = { "このコードを削除しますか？", "Delete this chord?" };
    [SerializeField] private string[] scaleMessages = { "今のコードはすべて削除されます。よろしいですか？", "All current chords will be deleted. Continue?" };
    [SerializeField] private string[] dataMessages = { "このデータを削除しますか？", "Delete this data?" };

    private Action<bool> _onResult;
    private bool _isAnswered;

    #region パブリック関数 //*******************************************************************
    /// <summary>
    /// コードの削除確認。答えはownerのOnDeleteSequenceに返す
    /// </summary>
    public void Init(string chordName, ChordSequencer.DeletePanel owner)
    {
        Open(chordMessages, chordName, (isDelete) =>
        {
            // The press on Yes or No must not pick the sequence behind the dialog.
            owner.SuppressSequenceSelectionAfterConfirmButton();
            if (isDelete)
            {
                SEManager.Instance.Play("SE/PushDesitionButton29");
            }
            owner.OnDeleteSequence(isDelete);
        });
    }

    /// <summary>
    /// スケール作成（今のコードを置き換える）の確認
    /// </summary>
    public void InitForScale(Action<bool> onResult)
    {
        Open(scaleMessages, "", onResult);
    }

    /// <summary>
    /// セーブデータの削除確認。データ名はリストと同じ書式で表示する
    /// </summary>
    public void InitForData(string dataName, Action<bool> onResult, DataNameTextStyle dataNameTextStyle)
    {
        if (dataNameTextStyle != null)
        {
            dataNameTextStyle.Apply(nameText);
        }
        Open(dataMessages, dataName, onResult);
    }
    #endregion //*******************************************************************************

    private void Open(string[] messages, string subject, Action<bool> onResult)
    {
        _onResult = onResult;
        _isAnswered = false;
        yesButton.interactable = true;
        noButton.interactable = true;

        // The language is the one chosen in the language module; without it, Japanese.
        var localeManager = FindAnyObjectByType<LocaleManager.LocaleManager>();
        int localeNo = localeManager ? (int)localeManager.locale : 0;
        messageText.text = messages[localeNo];
        nameText.text = subject ?? "";

        // Listeners are added here, on the copy that is shown, never on the prefab itself.
        yesButton.onClick.RemoveListener(OnYesClicked);
        noButton.onClick.RemoveListener(OnNoClicked);
        yesButton.onClick.AddListener(OnYesClicked);
        noButton.onClick.AddListener(OnNoClicked);
    }

    private void OnYesClicked()
    {
        Answer(true);
    }

    private void OnNoClicked()
    {
        SEManager.Instance.Play("SE/Cancel4");
        Answer(false);
    }

    private void Answer(bool isYes)
    {
        if (_isAnswered)
        {
            return;
        }
        _isAnswered = true;

        // Both buttons are locked before the owner runs, as the dialog may live on until the end
        // of the frame.
        yesButton.interactable = false;
        noButton.interactable = false;
        _onResult?.Invoke(isYes);
    }
}
