/*
 * A Unity dialog for editing one chord, a list of MIDI notes plus a name, read from a
 * SequenceButton. Init activates the dialog, takes a snapshot of the target's chord and rebuilds
 * one NoteItem row per note under contentRoot, ordered so higher notes appear higher on screen.
 * Adding, deleting, octave shifting and drag-to-end reordering all change the NoteItem children.
 * After each change, _items is re-read from the hierarchy and the labels and chord name are
 * refreshed. Save writes the notes, sorted ascending, and the built name to the target; Close puts
 * the snapshot back when nothing was saved, then calls EditPanel.OnEditSequence. The chord name is
 * the root parsed from the snapshot, plus the input field text, plus "/X" when the lowest note's
 * pitch class differs from that root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace ChordSequencer
{
    /// <summary>
    /// RequestDelete and the three Reorder methods take a NoteItem or pointer data, so the note
    /// rows drive them; the play and input-field handlers are public so UI events can be wired to
    /// them.
    /// </summary>
    public class EditDialog : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private RectTransform contentRoot;
        /// <summary>
        /// Instantiated under contentRoot once per note; each instance's Init receives this dialog
        /// and a MIDI value already clamped to minMidi..maxMidi.
        /// </summary>
        [SerializeField] private NoteItem noteItemPrefab;

        [Header("Limits")]
        [SerializeField] private int maxNotes = 7;
        [SerializeField] private int minNotes = 1;

        [Header("Rules")]
        /// <summary>最小MIDI</summary>
        [SerializeField] private int minMidi = 24;
        /// <summary>最大MIDI</summary>
        [SerializeField] private int maxMidi = 108;

        [SerializeField] private TMP_InputField chordNameInput;
        [SerializeField] private Button addNoteButton;
        [SerializeField] private Button saveButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button resetButton;
        /// <summary>
        /// Used only to find its TextMeshPro label, which mirrors the built chord name.
        /// </summary>
        [SerializeField] private Button sequenceButton;

        [Header("Octave Buttons (Optional)")]
        [SerializeField] private Button octaveUpButton;
        [SerializeField] private Button octaveDownButton;

        [Header("Add Note")]
        [SerializeField] private TMP_Dropdown addNoteDropdown;

        // 音名リスト（12個、Cから順に）
        private static readonly string[] ToneNames = {
            "C", "C#", "D", "D#", "E", "F",
            "F#", "G", "G#", "A", "A#", "B"
        };

        [Header("Assets")]
        [SerializeField] private TextMeshProUGUI chordNameText;
        [SerializeField] private TextMeshProUGUI baseNoteText;
        [SerializeField] private TextMeshProUGUI onNoteText;

        [Header("Delete Mode")]
        [SerializeField] private Toggle deleteModeToggle;
        [SerializeField] private Image deleteModeTint;
        [SerializeField] private Color deleteModeColor = new Color(1f, 0.7f, 0.7f, 1f);
        [SerializeField] private Color normalColor = Color.white;

        /// <summary>
        /// False when no toggle is assigned; it blocks adding notes, saving, octave shifts and
        /// dragging.
        /// </summary>
        public bool IsDeleteMode => deleteModeToggle != null && deleteModeToggle.isOn;

        [Header("Reorder UX")]
        [SerializeField] private RectTransform placeholderPrefab;
        [Header("UI Camera")]
        [SerializeField] private Camera uiCamera;

        /// <summary>
        /// A copy of the target's chord taken at Init; hasValue stays false when there is no
        /// target, which disables Reset and the restore on Close.
        /// </summary>
        private struct Snapshot
        {
            public bool hasValue;
            public int[] notes;
            public string chordName;
        }

        private Snapshot _snapshot;

        private RectTransform _placeholder;
        private LayoutElement _placeholderLE;
        private NoteItem _draggingItem;

        // 0=上端, 1=下端
        private int _targetEndSlot = -1;
        /// <summary>
        /// Receives SuppressSequenceSelectionAfterDialogButton on Save and Close, and
        /// OnEditSequence when the dialog closes.
        /// </summary>
        private EditPanel _editPanel;

        private SequenceButton _target;
        /// <summary>
        /// Set by OnSave and cleared by Init; while false, Close writes the snapshot back to the
        /// target.
        /// </summary>
        private bool _hasSavedChanges;
        /// <summary>
        /// The root parsed from the snapshot name; it is not editable through the input field and
        /// is the fixed prefix of every built name.
        /// </summary>
        private string _baseNoteName = "";
        /// <summary>
        /// May be null, and null is treated as Reverse Arrangement off in every ordering decision.
        /// </summary>
        private VerticalLayoutGroup _vlg;

        /// <summary>
        /// A cache of the NoteItem children in sibling order, without the placeholder; callers
        /// re-read it through SyncItemsFromHierarchy before relying on it.
        /// </summary>
        private readonly List<NoteItem> _items = new();

        // =========================
        // Lifecycle
        // =========================
        private void Awake()
        {
            if (contentRoot != null)
            {
                _vlg = contentRoot.GetComponent<VerticalLayoutGroup>();
            }

            // Listeners are registered once here; the octave buttons shift by 12 semitones in
            // either direction.
            if (addNoteButton != null) addNoteButton.onClick.AddListener(OnAddNote);
            if (saveButton != null) saveButton.onClick.AddListener(OnSave);
            if (closeButton != null) closeButton.onClick.AddListener(OnClose);
            if (resetButton != null) resetButton.onClick.AddListener(OnReset);
            if (octaveUpButton != null) octaveUpButton.onClick.AddListener(() => { ShiftAllOctave(+12); });
            if (octaveDownButton != null) octaveDownButton.onClick.AddListener(() => { ShiftAllOctave(-12); });

            if (deleteModeToggle != null)
            {
                deleteModeToggle.onValueChanged.AddListener(OnDeleteModeChanged);
            }

            // 追加音名ドロップダウンの選択肢を登録
            if (addNoteDropdown != null)
            {
                // itemText の可変サイズを固定に戻し、ラベル用の横座標を確定させてから計算する。
                var itemText = addNoteDropdown.itemText;
                // The checkmark is a 40 by 40 box centred at x=28 from the left edge, so it spans
                // 8 to 48; the label's left offset of 58 leaves a 10-pixel gap after it.
                itemText.enableAutoSizing = false;
                itemText.fontSize = 42f;

                var itemRow = addNoteDropdown.itemText.GetComponentInParent<Toggle>(true).gameObject.GetComponent<RectTransform>();
                var itemCheckmark = itemRow.GetComponent<Toggle>().graphic.rectTransform;
                itemCheckmark.anchorMin = new Vector2(0f, 0.5f);
                itemCheckmark.anchorMax = new Vector2(0f, 0.5f);
                itemCheckmark.pivot = new Vector2(0.5f, 0.5f);
                itemCheckmark.sizeDelta = new Vector2(40f, 40f);
                itemCheckmark.anchoredPosition = new Vector2(28f, 0f);

                var itemRect = itemText.rectTransform;
                itemRect.offsetMin = new Vector2(58f, itemRect.offsetMin.y);
                itemRect.offsetMax = new Vector2(-10f, itemRect.offsetMax.y);
                itemText.textWrappingMode = TextWrappingModes.NoWrap;

                // Any extra height the row's parent had over the row is kept as padding, so for
                // example a parent of 70 around a row of 50 becomes 80 around the new 60-pixel
                // row.
                var dropdownButton = (RectTransform)itemRow.parent;
                var itemHeightPadding = Mathf.Max(0f, dropdownButton.rect.height - itemRow.rect.height);

                itemRow.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60f);
                dropdownButton.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60f + itemHeightPadding);

                var template = (RectTransform)dropdownButton.transform.parent;
                var templateHeightPadding = Mathf.Max(0f, addNoteDropdown.template.rect.height - template.rect.height);
                // The template's body is 300 pixels, which is five 60-pixel rows, plus both
                // measured paddings.
                addNoteDropdown.template.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 300f + itemHeightPadding + templateHeightPadding);

                // The twelve tone names replace any existing options, and value 0 selects C.
                addNoteDropdown.ClearOptions();
                addNoteDropdown.options = ToneNames.Select(n => new TMP_Dropdown.OptionData(n)).ToList();
                addNoteDropdown.value = 0;

                // Each label is measured with unbounded width and height to find the widest
                // natural label.
                var maxItemLabelWidth = 0f;
                foreach (var option in addNoteDropdown.options)
                {
                    maxItemLabelWidth = Mathf.Max(maxItemLabelWidth, itemText.GetPreferredValues(option.text, float.PositiveInfinity, float.PositiveInfinity).x);
                }

                var templatePadding = Mathf.Max(0f, addNoteDropdown.template.rect.width - itemRow.rect.width);
                // The width is at least the dropdown's own width; otherwise it is the widest label
                // plus 68 (the 58 left offset and 10 right inset), plus the template's side
                // padding and 8 more.
                var dropdownWidth = Mathf.Max(((RectTransform)addNoteDropdown.transform).rect.width, maxItemLabelWidth + 68f + templatePadding + 8f);
                addNoteDropdown.template.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, dropdownWidth);
            }

            if (deleteModeToggle != null)
            {
                deleteModeToggle.isOn = false;
            }
            ApplyDeleteModeVisual(IsDeleteMode);
            // The dialog stays hidden until Init opens it; when Init's activation is what runs
            // Awake (a dialog made inactive), it stays open.
            if (!_suppressOnEnableRefresh) gameObject.SetActive(false);
        }

        /// <summary>
        /// Removes the toggle listener added in Awake.
        /// </summary>
        private void OnDestroy()
        {
            if (deleteModeToggle != null)
            {
                deleteModeToggle.onValueChanged.RemoveListener(OnDeleteModeChanged);
            }
        }

        /// <summary>
        /// Set by Init; while the manager is null, every play and stop handler returns at once.
        /// </summary>
        private MidiStreamManager _midiStreamManager;
        private int _midiStreamChannel;

        // =========================
        // Public API
        // =========================
        public void Init(SequenceButton target, EditPanel editPanel, MidiStreamManager midiStreamManager, int midiStreamChannel)
        {
            _midiStreamManager = midiStreamManager;
            _midiStreamChannel = midiStreamChannel;

            _editPanel = editPanel;
            _target = target;
            // The flag goes up before activation so OnEnable skips its refresh, and so an Awake
            // triggered by this activation does not hide the dialog again; it comes down after the
            // rebuild.
            _suppressOnEnableRefresh = true;
            // ここで先にアクティブ化してからレイアウトを確定させる（非アクティブだと ForceRebuild が効かない）
            gameObject.SetActive(true);

            // 赤モードはダイアログ全体の状態なので先に外す（以降の Rebuild の見栄えにも効く）
            if (deleteModeToggle != null)
            {
                deleteModeToggle.isOn = false;
            }

            // A fresh snapshot is taken on every open and is not updated by Save, so Reset always
            // returns to the chord as it was when the dialog opened.
            CaptureSnapshotFromTarget();
            _hasSavedChanges = false;

            RebuildFromSnapshot_NoMidiChange();
            _suppressOnEnableRefresh = false;

            // Needed here because OnEnable skipped its refresh during activation.
            RefreshButtonsInteractable();
        }

        /// <summary>
        /// ToArray gives the snapshot its own array; null notes become an empty array and a null
        /// name becomes "".
        /// </summary>
        private void CaptureSnapshotFromTarget()
        {
            if (_target == null)
            {
                _snapshot = default;
                return;
            }

            var (notes, chordName) = _target.GetChord();
            _snapshot = new Snapshot
            {
                hasValue = true,
                notes = (notes != null) ? notes.ToArray() : Array.Empty<int>(),
                chordName = chordName ?? ""
            };
        }

        /// <summary>
        /// The sound plays even without a snapshot; otherwise any drag is cancelled, delete mode is
        /// turned off and the rows are rebuilt from the snapshot, while the target itself is left
        /// unchanged.
        /// </summary>
        private void OnReset()
        {
            AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/Cancel4");
            if (!_snapshot.hasValue)
            {
                return;
            }

            CancelDragging();
            if (deleteModeToggle != null)
            {
                deleteModeToggle.isOn = false;
            }
            RebuildFromSnapshot_NoMidiChange();
            RefreshButtonsInteractable();
        }

        /// <summary>
        /// Used by Init and Reset; with no snapshot the list is left empty and the name labels are
        /// not touched.
        /// </summary>
        private void RebuildFromSnapshot_NoMidiChange()
        {
            ClearItems();
            HidePlaceholder();

            if (!_snapshot.hasValue)
            {
                return;
            }

            // For example, "C#m7/E" yields a root of "C#" and an input text of "m7"; the slash
            // part is recomputed from the notes later.
            var (baseName, chordName) = ParseChordName(_snapshot.chordName);
            _baseNoteName = baseName;
            if (baseNoteText != null) baseNoteText.text = _baseNoteName;
            if (chordNameInput != null) chordNameInput.text = chordName;

            var notes = (_snapshot.notes ?? Array.Empty<int>()).ToList();
            foreach (var midi in notes)
            {
                var item = Instantiate(noteItemPrefab, contentRoot);
                // Values outside the range are clamped as rows are created; for example, 20
                // becomes 24.
                item.Init(this, Mathf.Clamp(midi, minMidi, maxMidi));
            }

            // Sorting comes before the sync so that _items follows pitch order, and the name
            // refresh after it recomputes the slash bass from the new rows.
            ReorderChildrenByMidi();
            SyncItemsFromHierarchy();
            RefreshLabels();
            RefreshChordNameDisplay();
        }

        /// <summary>
        /// Two passes run: the first destroys cached items, the second destroys any NoteItem child
        /// the cache missed, always skipping the placeholder. Each child is detached first because
        /// Destroy only takes effect at the end of the frame, and child counts read right
        /// afterwards would still see it.
        /// </summary>
        private void ClearItems()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                var it = _items[i];
                if (it == null) continue;
                it.transform.SetParent(null, false);
                Destroy(it.gameObject);
            }
            _items.Clear();

            if (contentRoot != null)
            {
                for (int i = contentRoot.childCount - 1; i >= 0; i--)
                {
                    var t = contentRoot.GetChild(i);

                    if (_placeholder != null && t == _placeholder.transform)
                        continue;

                    if (t.GetComponent<NoteItem>() != null)
                    {
                        t.SetParent(null, false);
                        Destroy(t.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Entering delete mode drops any drag in progress and hides its placeholder.
        /// </summary>
        private void OnDeleteModeChanged(bool isOn)
        {
            ApplyDeleteModeVisual(isOn);
            if (isOn)
            {
                CancelDragging();
            }
            RefreshButtonsInteractable();
        }

        private void ApplyDeleteModeVisual(bool isOn)
        {
            if (deleteModeTint != null)
            {
                deleteModeTint.color = isOn ? deleteModeColor : normalColor;
            }
        }

        /// <summary>
        /// NoteItem からの削除要求（赤モード中のタップ）。
        /// </summary>
        public void RequestDelete(NoteItem item)
        {
            // A null item is ignored; the resync makes the minNotes check count the rows actually
            // present.
            if (item == null)
            {
                return;
            }

            SyncItemsFromHierarchy();
            if (_items.Count <= minNotes)
            {
                return;
            }

            if (_draggingItem == item)
            {
                CancelDragging();
            }

            // Detached before Destroy so the resort and resync that follow no longer count it.
            item.transform.SetParent(null, false);
            Destroy(item.gameObject);

            ReorderChildrenByMidi();
            SyncItemsFromHierarchy();
            RefreshLabels();
            RefreshChordNameDisplay();
            RefreshButtonsInteractable();
        }

        // =========================
        // Reorder API (両端方式)
        // =========================
        public void BeginReorder_EndsOnly(NoteItem item, int originalSiblingIndex, float preferredHeight)
        {
            // 赤モード中はドラッグ並び替え無効
            if (IsDeleteMode)
            {
                return;
            }
            // Without a root or placeholder prefab no drag state is set, so Update and End return
            // early because _draggingItem is null.
            if (contentRoot == null || placeholderPrefab == null) return;

            _draggingItem = item;

            EnsurePlaceholder();
            _placeholder.SetParent(contentRoot, false);
            _placeholder.gameObject.SetActive(true);

            // A missing or near-zero height from the caller falls back to 48.
            float finalH = (preferredHeight > 0.01f) ? preferredHeight : 48f; // 例: ノートの高さ
            _placeholderLE.preferredHeight = finalH;
            _placeholderLE.minHeight = finalH;
            _placeholderLE.flexibleHeight = 0f;

            // childCount now includes the placeholder, so the clamp keeps the requested index
            // inside the current children.
            int maxIndex = Mathf.Max(0, contentRoot.childCount - 1);
            _placeholder.SetSiblingIndex(Mathf.Clamp(originalSiblingIndex, 0, maxIndex));
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);

            // -1 means no end has been chosen yet; Update sets 0 for the top and 1 for the bottom.
            _targetEndSlot = -1;
        }

        public void UpdateReorder_EndsOnly(PointerEventData eventData)
        {
            // 赤モード中はドラッグ並び替え無効
            if (IsDeleteMode)
            {
                return;
            }
            if (_draggingItem == null) return;
            if (_placeholder == null) return;
            if (!_placeholder.gameObject.activeSelf) return;

            // A pointer above the list's vertical midpoint picks the top end and one below picks
            // the bottom; the placeholder only moves when that choice changes, which avoids a
            // layout rebuild on every drag event.
            float mid = GetContentRootMidScreenY(eventData);

            int desiredEndSlot = (eventData.position.y >= mid) ? 0 : 1;

            if (desiredEndSlot == _targetEndSlot) return;

            _targetEndSlot = desiredEndSlot;
            SetPlaceholderToEnd(desiredEndSlot);
        }

        public void EndReorder_EndsOnly(NoteItem item)
        {
            // 赤モード中はドラッグ並び替え無効
            if (IsDeleteMode)
            {
                return;
            }
            if (_draggingItem == null) return;

            // The slot is read before the drag state is cleared; a drag that never chose an end
            // only re-reads the current order.
            var endSlot = _targetEndSlot;
            HidePlaceholder();
            _draggingItem = null;
            _targetEndSlot = -1;

            // 端が決まっていなければ並びの確定のみ
            if (endSlot == -1)
            {
                SyncItemsFromHierarchy();
                RefreshLabels();
                RefreshChordNameDisplay();
                RefreshButtonsInteractable();
                return;
            }

            // The first sibling is the top row normally and the bottom row under Reverse
            // Arrangement, so index 0 is used for top-without-reverse and for bottom-with-reverse,
            // and the last index otherwise.
            item.transform.SetParent(contentRoot, true);
            // With Reverse Arrangement on, the first sibling shows at the bottom.
            if ((endSlot == 0) == (_vlg == null || !_vlg.reverseArrangement))
            {
                item.transform.SetSiblingIndex(0);
            }
            else
            {
                // The hidden placeholder is still a child, so childCount - 1 is simply the last
                // index.
                int placeholderIndex = contentRoot.childCount - 1;
                item.transform.SetSiblingIndex(placeholderIndex);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);

            // Snapping compares the dropped item only with the other rows.
            SyncItemsFromHierarchy();
            var others = _items.Where(x => x != null && x != item).ToList();
            if (others.Count > 0)
            {
                var snapped = item.Midi;
                if (endSlot == 0)
                {
                    // Dropped at the top, the note rises by octaves until it is above every other
                    // note, stopping if the next octave would pass maxMidi.
                    // Example: item 48 with others up to 64 goes 48, 60, 72 and stops, since 72 >
                    // 64.
                    int othersMaxMidi = others.Max(x => x.Midi);
                    while (snapped <= othersMaxMidi && snapped + 12 <= maxMidi) snapped += 12;
                    // The clamp also covers a value that was outside the range before the loop.
                    snapped = Mathf.Clamp(snapped, minMidi, maxMidi);
                }
                else
                {
                    // The mirror of the top case: the note drops by octaves until it is below
                    // every other note, stopping before it would pass minMidi. Example: item 72
                    // with a lowest other note of 60 goes 72, 60, 48 and stops.
                    int othersMinMidi = others.Min(x => x.Midi);
                    while (snapped >= othersMinMidi && snapped - 12 >= minMidi) snapped -= 12;
                    snapped = Mathf.Clamp(snapped, minMidi, maxMidi);
                }
                item.SetMidi(snapped);
            }
            else
            {
                // With no other rows, the value is only clamped.
                item.SetMidi(Mathf.Clamp(item.Midi, minMidi, maxMidi));
            }

            // ReorderChildrenByMidi is not called here, so the dropped row stays at the end it was
            // dropped on.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);

            SyncItemsFromHierarchy();
            RefreshLabels();
            RefreshChordNameDisplay();
            RefreshButtonsInteractable();
        }

        // =========================
        // Reorder helpers
        // =========================
        private float GetContentRootMidScreenY(PointerEventData eventData)
        {
            // uiCamera overrides the event camera; GetWorldCorners returns the corners clockwise
            // from the bottom left, so index 1 is the top and index 0 the bottom.
            Camera cam = uiCamera != null ? uiCamera : eventData.pressEventCamera;

            Vector3[] corners = new Vector3[4];
            contentRoot.GetWorldCorners(corners);
            float topY = RectTransformUtility.WorldToScreenPoint(cam, corners[1]).y;
            float bottomY = RectTransformUtility.WorldToScreenPoint(cam, corners[0]).y;
            return (topY + bottomY) * 0.5f;
        }

        /// <summary>
        /// Uses the same rule as EndReorder_EndsOnly, so the gap appears exactly where the row will
        /// land.
        /// </summary>
        private void SetPlaceholderToEnd(int endSlot)
        {
            // With Reverse Arrangement on, the first sibling shows at the bottom.
            if ((endSlot == 0) == (_vlg == null || !_vlg.reverseArrangement))
            {
                _placeholder.SetSiblingIndex(0);
            }
            else
            {
                _placeholder.SetSiblingIndex(contentRoot.childCount - 1);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);
        }

        /// <summary>
        /// Clears the drag state without moving any row.
        /// </summary>
        private void CancelDragging()
        {
            HidePlaceholder();
            _draggingItem = null;
            _targetEndSlot = -1;
        }

        private void EnsurePlaceholder()
        {
            // Created once, without a parent and inactive; a LayoutElement is added if missing so
            // its height can be set for each drag.
            if (_placeholder != null) return;

            _placeholder = Instantiate(placeholderPrefab);
            _placeholder.name = "ReorderPlaceholder";

            _placeholderLE = _placeholder.GetComponent<LayoutElement>();
            if (_placeholderLE == null)
            {
                _placeholderLE = _placeholder.gameObject.AddComponent<LayoutElement>();
            }

            _placeholder.gameObject.SetActive(false);
        }

        private void HidePlaceholder()
        {
            if (_placeholder != null)
            {
                _placeholder.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 並びの確定のみ：MIDI値ソートで子の順序を変える。
        /// </summary>
        private void ReorderChildrenByMidi()
        {
            // The placeholder and any child without a NoteItem are skipped.
            if (contentRoot == null) return;

            var items = new List<NoteItem>();
            for (int i = 0; i < contentRoot.childCount; i++)
            {
                var t = contentRoot.GetChild(i);
                if (_placeholder != null && t == _placeholder.transform) continue;

                if (t.TryGetComponent(out NoteItem n))
                    items.Add(n);
            }

            // Zero or one rows need no reordering.
            if (items.Count <= 1) return;

            // _items は上から順（上ほど大）を維持したいので、ここで明示的に並べる。
            var sorted = items.OrderBy(x => x.Midi).ToList();
            // Reverse Arrangement が OFF のときは高い音から順に挿入し、
            // ON のときは低い音から挿入して、見た目では常に上ほど高い音になるようにする。
            if (_vlg == null || !_vlg.reverseArrangement)
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    // Example: notes 60, 64 and 67 get indices 0, 1 and 2 as 67, 64 and 60, so 67
                    // is drawn on top.
                    sorted[sorted.Count - 1 - i].transform.SetSiblingIndex(i);
                }
            }
            else
            {
                for (int i = 0; i < sorted.Count; i++)
                {
                    sorted[i].transform.SetSiblingIndex(i);
                }
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);
        }

        /// <summary>
        /// contentRoot の子の現在順を _items に反映
        /// </summary>
        private void SyncItemsFromHierarchy()
        {
            // No contentRoot null check is made here. _items follows sibling order, so with normal
            // arrangement _items[0] is the top row.
            _items.Clear();

            for (int i = 0; i < contentRoot.childCount; i++)
            {
                var t = contentRoot.GetChild(i);
                if (_placeholder != null && t == _placeholder.transform) continue;

                if (t.TryGetComponent(out NoteItem n))
                    _items.Add(n);
            }
        }

        private void RefreshLabels()
        {
            foreach (var it in _items)
            {
                it.UpdateLabel();
            }
        }

        // =========================
        // Button handlers
        // =========================
        private void RefreshButtonsInteractable()
        {
            // Reads _items as it stands, so callers resync first; Save depends only on delete
            // mode, Reset only on the snapshot, and the octave buttons need at least one row.
            if (addNoteButton != null) addNoteButton.interactable = !IsDeleteMode && _items.Count < maxNotes;
            if (resetButton != null) resetButton.interactable = _snapshot.hasValue;
            if (saveButton != null) saveButton.interactable = !IsDeleteMode;
            if (octaveUpButton != null) octaveUpButton.interactable = !IsDeleteMode && _items.Count > 0;
            if (octaveDownButton != null) octaveDownButton.interactable = !IsDeleteMode && _items.Count > 0;
        }

        private void OnAddNote()
        {
            // 赤モード中は追加不可
            if (IsDeleteMode)
            {
                return;
            }
            AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PushDesitionButton29");
            // The resync makes the maxNotes check count the real rows.
            SyncItemsFromHierarchy();
            if (_items.Count >= maxNotes)
            {
                RefreshButtonsInteractable();
                return;
            }

            // ドロップダウンで選択された音名に対応するMIDIを計算
            var selectedIndex = addNoteDropdown != null ? addNoteDropdown.value : 0;
            // The chosen pitch class starts in the octave of the highest note and rises until it
            // is above it. Example: highest 64 with D (2) gives 60 + 2 = 62, which is not above
            // 64, so the result is 74. With no rows 60 stands in as the highest, so choosing C
            // gives 72.
            var highestMidi = _items.Count > 0 ? _items.Max(i => i.Midi) : 60;
            // 最高音のオクターブを基準に、選択音の最初の値を計算（最高音を超えるまで +12）
            var midi = (highestMidi / 12) * 12 + selectedIndex;
            while (midi <= highestMidi) midi += 12;
            var item = Instantiate(noteItemPrefab, contentRoot);
            item.Init(this, Mathf.Clamp(midi, minMidi, maxMidi));

            // Resorting moves the new row into pitch order.
            ReorderChildrenByMidi();
            SyncItemsFromHierarchy();
            RefreshLabels();
            RefreshChordNameDisplay();
            RefreshButtonsInteractable();
        }

        /// <summary>
        /// The double modulo keeps the index at 0..11; the octave uses integer division, so 60 is
        /// "C4" and 69 is "A4".
        /// </summary>
        public static string MidiToName(int midi)
        {
            var idx = (midi % 12 + 12) % 12;
            var octave = (midi / 12) - 1;
            return $"{ToneNames[idx]}{octave}";
        }

        /// <summary>
        /// Each note is clamped on its own, so near a bound the notes stop moving; for example, 100
        /// shifted up becomes 108, not 112.
        /// </summary>
        private void ShiftAllOctave(int delta)
        {
            // 赤モード中は全体移動不可
            if (IsDeleteMode)
            {
                return;
            }
            AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PushDesitionButton29");
            SyncItemsFromHierarchy();
            if (_items.Count == 0)
            {
                return;
            }

            foreach (var item in _items)
            {
                var snapped = Mathf.Clamp(item.Midi + delta, minMidi, maxMidi);
                item.SetMidi(snapped);
            }

            RefreshLabels();
            RefreshChordNameDisplay();
        }

        private void OnSave()
        {
            // The sound and the suppression call happen even when there is no target.
            AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PushDesitionButton29");
            _editPanel?.SuppressSequenceSelectionAfterDialogButton();
            if (_target == null)
            {
                return;
            }
            SyncItemsFromHierarchy();

            // Notes are saved in ascending pitch whatever the row order on screen.
            var notes = _items
                .OrderBy(i => i.Midi)
                .Select(i => i.Midi)
                .ToArray();

            var chordName = BuildChordName();

            _target.SetChord(notes, chordName);
            // The snapshot is left as it was, so a later Close does not restore it and a Reset
            // still returns to the chord at opening.
            _hasSavedChanges = true;

            RefreshChordNameDisplay();
        }

        private void OnClose()
        {
            // Without a save, the target gets the snapshot back; control then passes to
            // EditPanel.OnEditSequence.
            AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/Cancel4");
            _editPanel?.SuppressSequenceSelectionAfterDialogButton();
            if (!_hasSavedChanges)
            {
                RestoreTargetFromSnapshot();
            }
            _editPanel.OnEditSequence();
        }

        /// <summary>
        /// 編集ダイアログのシーケンス再生（長押し開始）
        /// 編集中の和音すべてを同時に再生する。
        /// </summary>
        public void OnPlaySequenceDown()
        {
            // All current rows are sent, in sibling order, on the channel given to Init.
            if (_midiStreamManager == null) return;
            SyncItemsFromHierarchy();
            if (_items.Count == 0) return;
            var notes = _items.Select(i => i.Midi).ToArray();
            _midiStreamManager.PlayChord(notes, _midiStreamChannel);
        }

        public void OnPlaySequenceUp()
        {
            if (_midiStreamManager == null) return;
            _midiStreamManager.StopChord();
        }

        public void OnPlayNoteDown(int note)
        {
            // The note argument is played as given; the call does nothing when the dialog has no
            // rows.
            if (_midiStreamManager == null) return;
            SyncItemsFromHierarchy();
            if (_items.Count == 0) return;
            _midiStreamManager.PlayNote(note, _midiStreamChannel);
        }

        public void OnPlayNoteUp()
        {
            if (_midiStreamManager == null) return;
            _midiStreamManager.StopNote();
        }

        public void OnInputFieldValueChanged(string value)
        {
            // 入力が変わったら和音名の表示を更新
            RefreshChordNameDisplay();
        }

        private void RefreshChordNameDisplay()
        {
            // BuildChordName also updates and shows or hides onNoteText through GetSlashBassName.
            var name = BuildChordName();
            if (chordNameText != null) chordNameText.text = name;
            if (sequenceButton != null)
            {
                var buttonLabel = sequenceButton.GetComponentInChildren<TextMeshProUGUI>();
                if (buttonLabel != null) buttonLabel.text = name;
            }
        }

        private void RestoreTargetFromSnapshot()
        {
            // ToArray gives the target its own array rather than the snapshot's.
            if (_target == null || !_snapshot.hasValue) return;

            var notes = _snapshot.notes != null ? _snapshot.notes.ToArray() : Array.Empty<int>();
            _target.SetChord(notes, _snapshot.chordName ?? "");
        }

        private string BuildChordName()
        {
            // Example: root "C", input "m7" and lowest note E give "Cm7/E".
            var userEdited = chordNameInput != null ? chordNameInput.text : "";
            var slash = GetSlashBassName();
            return _baseNoteName + userEdited + slash;
        }

        /// <summary>
        /// 最低音の音名がベース音と異なる場合は "/N" を返し、同じ場合は空文字。
        /// ベース音が未設定（ChordNameに先頭音がない）場合も空文字。
        /// </summary>
        private string GetSlashBassName()
        {
            // Besides returning the suffix, this resyncs _items and sets onNoteText. An empty root
            // gives no slash part.
            SyncItemsFromHierarchy();
            if (_items.Count == 0 || string.IsNullOrEmpty(_baseNoteName))
            {
                SetOnNoteText("");
                return "";
            }

            // ベース音をオクターブ非依存のPitchClass(0-11)に変換して比較
            var basePitchClass = ToneNameToPitchClass(_baseNoteName);
            // A root that is not one of the twelve names yields -1 and no slash part.
            if (basePitchClass < 0)
            {
                SetOnNoteText("");
                return "";
            }

            // 最低音をオクターブ非依存の音名で取得して比較
            var lowestItem = _items.OrderBy(i => i.Midi).FirstOrDefault();
            if (lowestItem == null)
            {
                SetOnNoteText("");
                return "";
            }
            var lowestNoteName = MidiToToneName(lowestItem.Midi);   // 音名のみ (例: C)
            var lowestPitchClass = ToneNameToPitchClass(lowestNoteName); // オクターブ非依存のクラス

            // Example: with root C, notes 52, 60 and 67 give "/E" because the lowest note is E; a
            // lowest note of 48 (C) gives "".
            var result = (lowestPitchClass != basePitchClass) ? "/" + lowestNoteName : "";
            SetOnNoteText(result);
            return result;
        }

        private void SetOnNoteText(string value)
        {
            // The label is hidden whenever its text is empty.
            if (onNoteText == null) return;
            onNoteText.text = value;
            onNoteText.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }

        /// <summary>
        /// "C#m7" などからベース音("C#")とサフィックス("m7")を取り出す。
        /// "/..." のスラッシュ部分は無視して、和音名の本体のみを扱う。
        /// </summary>
        private static (string baseName, string rest) ParseChordName(string chordName)
        {
            // スラッシュベースは編集対象外なので先に切り落とす
            var body = (chordName ?? "").Split('/')[0];

            // より長い音名を試す（"C#" を "C" より優先）
            foreach (var note in ToneNames.OrderByDescending(t => t.Length))
            {
                // Names are tried longest first so "C#" wins over "C". Example: "F#m7/A" gives
                // ("F#", "m7"), "m7" gives ("", "m7"), and "Db" gives ("D", "b").
                if (body.StartsWith(note))
                {
                    return (note, body[note.Length..]);
                }
            }
            return ("", body);
        }

        private static int ToneNameToPitchClass(string toneName)
        {
            // Only an exact match against the twelve names succeeds; any other text gives -1.
            return Array.IndexOf(ToneNames, toneName);
        }

        private static string MidiToToneName(int midi)
        {
            // The double modulo keeps negative MIDI values inside the array.
            var pitchClass = ((midi % 12) + 12) % 12;
            return ToneNames[pitchClass];
        }

        private void OnEnable()
        {
            // Skipped while Init is running; otherwise it redraws the delete tint and button
            // states from the current fields.
            if (_suppressOnEnableRefresh)
            {
                return;
            }
            ApplyDeleteModeVisual(IsDeleteMode);
            RefreshButtonsInteractable();
        }

        /// <summary>
        /// True only inside Init, between activation and the end of the rebuild.
        /// </summary>
        private bool _suppressOnEnableRefresh;
    }
}
