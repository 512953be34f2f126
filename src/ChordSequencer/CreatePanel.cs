/*
 * Sets up the create screen for scales and chords. It fills three dropdowns, keeps the chosen
 * indices and the chord octave, and hands them to the director when a create button is pressed.
 * Init resizes the dropdown item templates and wires panel events: showing the cover panel shows
 * this panel, showing this panel re-measures two dropdowns and enables input, and hiding this
 * panel hides the cover again. Creating a scale first goes through a confirmation overlay that is
 * built at runtime. While that overlay exists, button clicks on this panel are ignored and its
 * CanvasGroup stays non-interactable. OnDisable removes the overlay and the event handlers that
 * Init added.
 */
using System;
using System.Linq;
using AudioManager;
using Panels;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ChordSequencer
{
    [RequireComponent(typeof(Panel))]
    [RequireComponent(typeof(CanvasGroup))]
    public class CreatePanel : MonoBehaviour
    {
        #region Assets
        [Header("Assets")]
        [SerializeField] TMP_Dropdown scaleDropdown;
        [SerializeField] TMP_Dropdown chordBaseDropdown;
        [SerializeField] TMP_Dropdown chordTypeDropdown;
        [SerializeField] TMP_InputField chordOcInputField;
        [SerializeField] Panel coverPanel;
        [SerializeField] ChordSequencerDirector chordSequencerDirector;
        [SerializeField] Panel createPanel;
        [SerializeField] DeletePanel deletePanel;
        [SerializeField] GameObject deleteConfirmPrefab;
        #endregion Asset

        /// <summary>
        /// Non-null exactly while the scale confirmation overlay is alive, and OnButtonClicked uses
        /// it as the lock that blocks every button.
        /// </summary>
        private GameObject _scaleConfirmOverlay;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// The three dropdown indices start at 0, matching the first option selected in Start, and
        /// are changed only by the dropdown value-changed handlers.
        /// </summary>
        private int _scaleIndex;
        /// <summary>
        /// Chord octave shown in chordOcInputField. Within this class it is set in Start and
        /// afterwards changed only by the up and down buttons, so text typed into the field is not
        /// read back here.
        /// </summary>
        private int _chordOc;
        private int _chordBaseIndex;
        private int _chordTypeIndex;
        /// <summary>
        /// RangeInt with start -1 and length 10 has end 9, so the octave buttons clamp to end - 1
        /// and keep the octave between -1 and 8.
        /// </summary>
        private RangeInt _keyOc = new(-1, 10);

        void Start()
        {
            // Input stays off until Panels_onDidShow runs after the panel has been shown.
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.interactable = false;

            var scaleGenerator = new ScaleGenerator();
            scaleDropdown.ClearOptions();
            scaleDropdown.AddOptions(scaleGenerator.ScaleNames);
            scaleDropdown.value = _scaleIndex; // 最初に選択する項目を指定
            scaleDropdown.captionText.text = scaleGenerator.ScaleNames[_scaleIndex];

            var chordGenerator = new ChordGenerator();
            // The initial octave is derived from the director's keyNo through ChordGenerator, not
            // from _keyOc.
            _chordOc = chordGenerator.GetOctaveNo(chordSequencerDirector.keyNo);
            chordOcInputField.text = _chordOc.ToString();
            chordBaseDropdown.ClearOptions();
            chordBaseDropdown.AddOptions(chordGenerator.ToneNames.ToList());
            chordBaseDropdown.value = _chordBaseIndex; // 最初に選択する項目を指定
            chordBaseDropdown.captionText.text = chordGenerator.ToneNames[_chordBaseIndex];

            chordTypeDropdown.ClearOptions();
            chordTypeDropdown.AddOptions(chordGenerator.ChordTypeNames);
            chordTypeDropdown.value = _chordTypeIndex; // 最初に選択する項目を指定
            chordTypeDropdown.captionText.text = chordGenerator.ChordTypeNames[_chordTypeIndex];
        }

        /// <summary>
        /// Restyles the dropdown's item template and sizes the template so that the widest option
        /// label fits. Item labels get a fixed 42pt font, the check mark is pinned 28px from the
        /// left at 40x40, and labels start 58px in so they clear it. Template width is max(200,
        /// ceil(widest label) + 96 + extraWidth) and height is 308; for example, a widest label of
        /// 150.3 with extraWidth 48 gives 151 + 96 + 48 = 295. It only changes the template, so it
        /// can be run again after options or layout change.
        /// </summary>
        private static void ConfigureDropdownItems(TMP_Dropdown dropdown, float extraWidth = 0f)
        {
            TMP_Text itemLabel = dropdown.itemText;
            itemLabel.enableAutoSizing = false;
            itemLabel.fontSize = 42f;
            // The item row is the Toggle that owns the item label; passing true lets it be found
            // while the template is inactive.
            Toggle itemToggle = itemLabel.GetComponentInParent<Toggle>(true);
            RectTransform itemRect = itemToggle.GetComponent<RectTransform>();
            RectTransform checkMarkRect = itemToggle.GetComponent<Toggle>().graphic.rectTransform;
            RectTransform labelRect;
            RectTransform scrollContentRect;
            RectTransform viewportRect;


            // チェックマークだけ左寄せする。他のテキスト位置は触らない。
            Vector2 leftPivot = new(0f, 0.5f);
            checkMarkRect.anchorMax = leftPivot;
            checkMarkRect.anchorMin = leftPivot;
            checkMarkRect.pivot = new Vector2(0.5f, 0.5f);
            checkMarkRect.sizeDelta = new Vector2(40f, 40f);
            checkMarkRect.anchoredPosition = new Vector2(28f, 0f);

            labelRect = itemLabel.rectTransform;
            labelRect.offsetMin = new Vector2(58f, labelRect.offsetMin.y);
            labelRect.offsetMax = new Vector2(-10f, labelRect.offsetMax.y);
            itemLabel.textWrappingMode = TextWrappingModes.NoWrap;

            // viewportRect and scrollContentRect are simply the item row's parent and grandparent
            // in the template hierarchy.
            viewportRect = (RectTransform)itemRect.parent;
            scrollContentRect = (RectTransform)viewportRect.parent;

            // Scrollbarの分だけ右側を空ける。
            scrollContentRect.anchorMin = Vector2.zero;
            scrollContentRect.anchorMax = Vector2.one;
            scrollContentRect.offsetMin = Vector2.zero;
            scrollContentRect.offsetMax = new Vector2(-20f, 0f);

            // viewportRect is pinned to the top at full width and 68px tall, and the 60px item row
            // is centred in it vertically.
            viewportRect.anchorMin = new Vector2(0f, 1f);
            viewportRect.anchorMax = Vector2.one;
            viewportRect.pivot = new Vector2(0.5f, 1f);
            viewportRect.anchoredPosition = Vector2.zero;
            viewportRect.sizeDelta = new Vector2(0f, 68f);
            itemRect.anchorMin = new Vector2(0f, 0.5f);
            itemRect.anchorMax = new Vector2(1f, 0.5f);
            itemRect.pivot = new Vector2(0.5f, 0.5f);
            itemRect.anchoredPosition = Vector2.zero;
            itemRect.sizeDelta = new Vector2(0f, 60f);

            // ラベル幅に余白を足し、テンプレート幅と文字幅が合うようにする。
            float maxLabelWidth = 0f;
            // Widths are measured with itemLabel's current font settings, which is why the 42pt
            // size is set before this loop.
            foreach (TMP_Dropdown.OptionData option in dropdown.options)
            {
                maxLabelWidth = Mathf.Max(maxLabelWidth, itemLabel.GetPreferredValues(option.text).x);
            }

            float targetWidth = Mathf.Max(200f, Mathf.Ceil(maxLabelWidth) + 96f + extraWidth);
            dropdown.template.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
            dropdown.template.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 308f);
            // Rects are refreshed from the template down to the label, so that labelRect.rect
            // below reports the width produced by the new template size.
            dropdown.template.ForceUpdateRectTransforms();
            scrollContentRect.ForceUpdateRectTransforms();
            viewportRect.ForceUpdateRectTransforms();
            itemRect.ForceUpdateRectTransforms();
            labelRect.ForceUpdateRectTransforms();

            // Second pass: if the resolved label rect is still narrower than the text plus the TMP
            // left and right margins plus 8px, the template grows by the shortfall. For example,
            // 159 required against a 140px label adds 19px to targetWidth.
            float requiredLabelWidth = Mathf.Ceil(maxLabelWidth) + itemLabel.margin.x + itemLabel.margin.z + 8f;
            float widthCorrection = Mathf.Max(0f, requiredLabelWidth - labelRect.rect.width);
            if (widthCorrection > 0f)
            {
                dropdown.template.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth + widthCorrection);
            }
        }

        /// <summary>
        /// Template sizes depend on the option text currently in each dropdown. Showing the cover
        /// panel starts a chain: the cover is shown, then this panel is shown, then the dropdowns
        /// are re-measured and input is enabled. Hiding this panel later hides the cover.
        /// </summary>
        public void Init()
        {
            ConfigureDropdownItems(scaleDropdown, 48f);
            ConfigureDropdownItems(chordBaseDropdown);
            ConfigureDropdownItems(chordTypeDropdown, 24f);

            coverPanel.SetVisible(true);
            // The handlers added here are removed only in OnDisable.
            coverPanel.onDidShow += CoverPanel_onDidShow;
            createPanel.onDidHide += Panels_onDidHide;
            createPanel.onDidShow += Panels_onDidShow;
        }

        private void Panels_onDidShow(Panel panel)
        {
            // Layout is forced first so the measured rects reflect the now-visible panel.
            // chordBaseDropdown is re-measured only in Init, not here.
            Canvas.ForceUpdateCanvases();
            ConfigureDropdownItems(scaleDropdown, 48f);
            ConfigureDropdownItems(chordTypeDropdown, 24f);
            _canvasGroup.interactable = true;
        }

        private void Panels_onDidHide(Panel obj)
        {
            coverPanel.SetVisible(false);
        }

        private void CoverPanel_onDidShow(Panel obj)
        {
            createPanel.SetVisible(true);
        }

        /// <summary>uGUI Button.onClickから参照</summary>
        /// <param name="button">uGUIが参照したButton</param>
        public void OnButtonClicked(Button button)
        {
            // Every button, Close included, is ignored while the scale confirmation overlay is
            // open.
            if (_scaleConfirmOverlay != null)
            {
                return;
            }

            // クリックされたボタンのGameObject名で場合分け
            switch (button.name)
            {
                // Cases match the clicked GameObject's name, so a button whose scene name differs
                // falls through to default and does nothing.
                case "ScaleCreateButton":
                    SEManager.Instance.Play("SE/PushDesitionButton29");
                    OpenScaleConfirm();
                    break;
                case "ChordOcUpButton":
                    SEManager.Instance.Play("SE/Cutter(Click)");
                    _chordOc++;
                    // Clamp is applied after stepping: at 8, Up gives 9, which goes back to 8; at
                    // -1, Down gives -2, which goes back to -1.
                    _chordOc = Mathf.Clamp(_chordOc, _keyOc.start, _keyOc.end - 1);
                    chordOcInputField.text = _chordOc.ToString();
                    break;
                case "ChordOcDownButton":
                    SEManager.Instance.Play("SE/Cutter(Click)");
                    _chordOc--;
                    _chordOc = Mathf.Clamp(_chordOc, _keyOc.start, _keyOc.end - 1);
                    chordOcInputField.text = _chordOc.ToString();
                    break;
                case "ChordCreateButton":
                    SEManager.Instance.Play("SE/PushDesitionButton29");
                    // Base and type are passed as option positions in the ToneNames and
                    // ChordTypeNames lists filled in Start, not as names.
                    chordSequencerDirector.OnCreateChord(_chordBaseIndex, _chordOc, _chordTypeIndex);
                    // Refreshes the delete panel's Delete All button now that a sequence may
                    // exist.
                    deletePanel.SetDeleteAllButtonEnable();
                    break;
                case "CloseButton":
                    SEManager.Instance.Play("SE/Cancel4");
                    // Input is turned off before hiding; onDidHide then hides the cover panel, and
                    // the next onDidShow turns input back on.
                    _canvasGroup.interactable = false;
                    createPanel.SetVisible(false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The dropdown's value-changed event passes the selected option index, which is stored and
        /// read only when a create button is pressed.
        /// </summary>
        public void OnScaleDropdownValueChanged(int value)
        {
            print($"Scale Dropdown value changed: {value}");
            _scaleIndex = value;
        }

        public void OnChordBaseDropdownValueChanged(int value)
        {
            print($"Chord Base Dropdown value changed: {value}");
            _chordBaseIndex = value;
        }
        public void OnChordTypeDropdownValueChanged(int value)
        {
            print($"Chord Type Dropdown value changed: {value}");
            _chordTypeIndex = value;
        }

        private void OpenScaleConfirm()
        {
            // Copied now so the callback creates the scale that was selected when the dialog
            // opened, even if _scaleIndex changes later.
            var selectedScale = _scaleIndex;

            // Assigning the field here turns on the click lock in OnButtonClicked before the
            // dialog is built.
            _scaleConfirmOverlay = new GameObject(
                "ScaleDeleteConfirmOverlay",
                typeof(RectTransform),
                typeof(Image),
                typeof(CanvasGroup));
            _scaleConfirmOverlay.layer = gameObject.layer;

            var overlayRect = (RectTransform)_scaleConfirmOverlay.transform;
            // Passing false keeps the local layout values instead of preserving world position;
            // zero offsets with 0..1 anchors stretch the dimming layer over this panel.
            overlayRect.SetParent(transform, false);
            overlayRect.anchorMin = Vector2.zero;
            overlayRect.anchorMax = Vector2.one;
            overlayRect.offsetMin = overlayRect.offsetMax = Vector2.zero;

            var overlayImage = _scaleConfirmOverlay.GetComponent<Image>();
            overlayImage.color = new Color(0f, 0f, 0f, 0.5f);

            var overlayGroup = _scaleConfirmOverlay.GetComponent<CanvasGroup>();
            // ignoreParentGroups keeps the overlay and its dialog clickable after this panel's own
            // CanvasGroup is made non-interactable below.
            overlayGroup.ignoreParentGroups = true;

            try
            {
                var confirmObj = Instantiate(deleteConfirmPrefab, overlayRect);
                var confirmRect = (RectTransform)confirmObj.transform;
                // prefabのRectが全画面(sizeDelta 0)等でも必ず中央に出す
                confirmRect.anchorMin = confirmRect.anchorMax = new Vector2(0.5f, 0.5f);
                confirmRect.anchoredPosition = Vector2.zero;

                var confirmPanel = confirmObj.GetComponent<DeleteConfirmPanel>();
                // Whenever the callback is invoked, the finally block removes the overlay and
                // restores input, whether the answer was yes or no and even if scale creation
                // throws.
                confirmPanel.InitForScale((confirmed) =>
                {
                    try
                    {
                        if (confirmed)
                        {
                            SEManager.Instance.Play("SE/PushDesitionButton29");
                            chordSequencerDirector.OnCreateScale(selectedScale);
                            deletePanel.SetDeleteAllButtonEnable();
                        }
                    }
                    finally
                    {
                        CloseScaleConfirm();
                    }
                });

                // Input is disabled only as the last step; if any earlier step throws, the catch
                // removes the partly built overlay and rethrows.
                _canvasGroup.interactable = false;
            }
            catch
            {
                CloseScaleConfirm();
                throw;
            }
        }

        private void CloseScaleConfirm()
        {
            if (_scaleConfirmOverlay != null)
            {
                // The overlay is deactivated first because Destroy takes effect later in the
                // frame, so this hides it at once.
                _scaleConfirmOverlay.SetActive(false);
                Destroy(_scaleConfirmOverlay);
                // Clearing the field releases the click lock. When no overlay exists, the method
                // only restores input.
                _scaleConfirmOverlay = null;
            }

            if (_canvasGroup != null)
            {
                // Input comes back only if this component is still active and enabled, so a call
                // from OnDisable leaves it off.
                _canvasGroup.interactable = isActiveAndEnabled;
            }
        }

        private void OnDisable()
        {
            // Closing the overlay here keeps a disabled panel from holding on to the overlay or
            // the click lock.
            CloseScaleConfirm();
            coverPanel.onDidShow -= CoverPanel_onDidShow;
            createPanel.onDidHide -= Panels_onDidHide;
            createPanel.onDidShow -= Panels_onDidShow;
        }
    }
}
