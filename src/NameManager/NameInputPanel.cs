using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using AudioManager;
using ScriptableEvent;

namespace NameManager
{
    /// <summary>
    /// 名前の入力パネル。NameManager.Openで開き、OKで名前を確定、キャンセルで閉じる。
    /// An empty or duplicate name is refused with a message and the panel stays open.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class NameInputPanel : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private TMP_InputField nameInputField;
        [SerializeField] private MessageManager messageManager;
        /// <summary>
        /// Raised with the name when no submit handler is set, e.g. to save under that name.
        /// </summary>
        [SerializeField] private GameEventWithString nameChange;

        [Header("Parameter")]
        // Each pair follows the Locale order: Jp first, then En.
        [SerializeField] private string[] emptyNameMessages = { "名前を入力してください", "Please enter a name." };
        [SerializeField] private string[] duplicateNameMessages = { "同じ名前がすでにあります", "This name already exists." };

        private Func<string, bool> _onSubmit;
        private List<string> _duplicateNames = new List<string>();
        /// <summary>
        /// Held from the first close step until the panel is hidden, so buttons do nothing twice.
        /// </summary>
        private bool _isLock;

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// nullのときはOKで名前変更イベントを発行する
        /// </summary>
        public void SetSubmitHandler(Func<string, bool> onSubmit)
        {
            _onSubmit = onSubmit;
            // Called on every Open, so a panel closed before is usable again.
            _isLock = false;
        }

        public void SetName(string inputName)
        {
            nameInputField.text = inputName ?? "";
        }

        public void SetDuplicateName(List<string> duplicateNames)
        {
            _duplicateNames = duplicateNames ?? new List<string>();
        }

        public void OnButtonClicked(Button button)
        {
            if (_isLock)
            {
                return;
            }

            switch (button.name)
            {
                case "OKButton":
                    SEManager.Instance.Play("SE/PushDesitionButton29");
                    Submit(nameInputField.text);
                    break;
                case "CancelButton":
                    SEManager.Instance.Play("SE/Cancel4");
                    Close();
                    break;
            }
        }
        #endregion //*******************************************************************************

        private void Submit(string inputName)
        {
            if (string.IsNullOrWhiteSpace(inputName))
            {
                ShowMessage(emptyNameMessages);
                return;
            }

            if (_duplicateNames.Contains(inputName))
            {
                ShowMessage(duplicateNameMessages);
                return;
            }

            if (_onSubmit != null)
            {
                // The handler refuses the name by returning false; the panel then stays open.
                if (!_onSubmit(inputName))
                {
                    return;
                }
            }
            else
            {
                nameChange.Raise(inputName);
            }

            Close();
        }

        private void ShowMessage(string[] messages)
        {
            // The language is the one chosen in the language module; without it, Japanese.
            var localeManager = FindAnyObjectByType<LocaleManager.LocaleManager>();
            int localeNo = localeManager ? (int)localeManager.locale : 0;
            messageManager.SetMessageText(messages[localeNo]);
            messageManager.Appearance();
        }

        private void Close()
        {
            _isLock = true;

            #region Animation

            // The reverse of NameManager.Open: the panel fades out, then the cover, and both end
            // inactive with alpha 0, as Open expects.
            GetComponent<CanvasGroup>().DOFade(0, 0.5f)
                .SetLink(gameObject)
                .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    coverPanel.GetComponent<CanvasGroup>().DOFade(0, 0.5f)
                        .SetLink(coverPanel)
                        .OnComplete(() =>
                        {
                            coverPanel.SetActive(false);
                        });
                });

            #endregion
        }
    }
}
