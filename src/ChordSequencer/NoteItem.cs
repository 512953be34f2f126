/*
 * Represents one MIDI note as a UI row inside an EditDialog. Init stores the dialog and note
 * number, fixes the row height, sets the label and a pitch-class sprite, and hooks the button. A
 * click in the dialog's delete mode asks the dialog to delete the row. Left-button drags outside
 * delete mode lift the row out of layout, make it follow the pointer, and forward begin, update
 * and end to the dialog's ends-only reorder calls, which decide where it lands. Pointer down, up
 * and exit are forwarded to the dialog's playback calls.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ChordSequencer
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(LayoutElement))]
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(Image))]
    public class NoteItem :
        MonoBehaviour,
        IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI label;

        [Header("Layout Fix")]
        [SerializeField] private float fallbackPreferredHeight = 48f;

        [Header("Drag Visual")]
        [SerializeField] private float dragAlpha = 0.85f;
        [SerializeField] private float dragScale = 1.03f;

        [Header("Materials")]
        [SerializeField] private Sprite[] sprites;

        public int Midi { get; private set; }

        /// <summary>
        /// Indexed by pitch class, 0 being C.
        /// </summary>
        private static readonly string[] ToneNames = {
            "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"
        };
        /// <summary>
        /// Sprite slot per pitch class, cycling 0..4, so sprites needs at least five entries.
        /// Example: MIDI 61 is pitch class 1, "C#", slot 1; MIDI 69 is pitch class 9, "A", slot 4.
        /// </summary>
        private static readonly int[] SpriteIndexs = {
            0, 1, 2, 3, 4, 0, 1, 2, 3, 4, 0, 1
        };

        private RectTransform _rt;
        private Button _button;
        private LayoutElement _le;
        private CanvasGroup _cg;

        private EditDialog _editDialog;

        private Transform _originalParent;
        private int _originalSiblingIndex;
        private Vector3 _originalScale;
        private float _originalAlpha;
        private Vector2 _dragPointerOffset;

        public void Init(EditDialog editDialog, int midi)
        {
            _editDialog = editDialog;
            Midi = midi;

            CacheRefsIfNeeded();
            EnsureLayoutHeight();
            UpdateLabel();
            SetupButtonHook();
            // The lookup goes through the note name. MidiToName always returns an entry of
            // ToneNames, so IndexOf finds it.
            GetComponent<Image>().sprite = sprites[SpriteIndexs[Array.IndexOf(ToneNames, MidiToName(midi))]];
        }

        public static string MidiToName(int midi) {
            // 負値や大きい値も安全に扱う
            int idx = (midi % 12 + 12) % 12;
            return ToneNames[idx];
        }
        void Awake()
        {
            CacheRefsIfNeeded();
            EnsureLayoutHeight();
            SetupButtonHook();
        }

        /// <summary>
        /// Every call re-snapshots the current scale and alpha as the originals. OnBeginDrag relies
        /// on this before it alters them.
        /// </summary>
        private void CacheRefsIfNeeded()
        {
            if (_rt == null) _rt = GetComponent<RectTransform>();
            if (_button == null) _button = GetComponent<Button>();
            if (_le == null) _le = GetComponent<LayoutElement>();
            if (_cg == null) _cg = GetComponent<CanvasGroup>();

            _originalScale = transform.localScale;
            _originalAlpha = _cg.alpha;
        }

        /// <summary>
        /// The listener is removed before being added, so calling this from both Awake and Init
        /// registers OnClicked only once.
        /// </summary>
        private void SetupButtonHook()
        {
            if (_button == null) return;

            _button.onClick.RemoveListener(OnClicked);
            _button.onClick.AddListener(OnClicked);
        }

        /// <summary>
        /// Outside delete mode a click does nothing here; playback comes from the pointer down and
        /// up handlers.
        /// </summary>
        private void OnClicked()
        {
            if (_editDialog == null) return;

            if (_editDialog.IsDeleteMode)
            {
                AudioManager.SEManager.Instance.Play("SE/Cancel8");
                _editDialog.RequestDelete(this);
                return;
            }

        }

        /// <summary>
        /// Locks the layout height to the current rect height. It uses fallbackPreferredHeight when
        /// the rect has not been laid out yet (height 0.01 or less).
        /// </summary>
        private void EnsureLayoutHeight()
        {
            if (_le == null) _le = GetComponent<LayoutElement>();
            if (_rt == null) _rt = GetComponent<RectTransform>();

            float h = _rt.rect.height;
            if (h <= 0.01f) h = fallbackPreferredHeight;

            _le.preferredHeight = h;
            _le.minHeight = h;
            _le.flexibleHeight = 0f;
        }

        public void SetMidi(int midi)
        {
            Midi = midi;
            UpdateLabel();
        }

        public void UpdateLabel()
        {
            if (label == null) return;
            label.text = $"{EditDialog.MidiToName(Midi)}  ({Midi})";
        }

        // ===== Drag & Drop (0/1のみ) =====

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Each drag handler exits in delete mode, for non-left buttons and without a dialog.
            // Begin, drag and end therefore reach the dialog only for left-button drags.
            if (_editDialog != null && _editDialog.IsDeleteMode) return;
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (_editDialog == null) return;

            CacheRefsIfNeeded();
            EnsureLayoutHeight();

            _originalParent = transform.parent;
            _originalSiblingIndex = transform.GetSiblingIndex();

            // レイアウト追従を一旦切る（位置を自由に動かす）
            _le.ignoreLayout = true;

            // 一番上に来るように（同じ親の中で）
            transform.SetAsLastSibling();

            // Turning raycast blocking off lets pointer raycasts during the drag pass through the
            // row to whatever lies beneath it.
            _cg.blocksRaycasts = false;
            _originalAlpha = _cg.alpha;
            _cg.alpha = dragAlpha;

            _originalScale = transform.localScale;
            transform.localScale = _originalScale * dragScale;

            // Keeps the grab point under the pointer. Example: a row at (300, 200) pressed at
            // (310, 195) gives an offset of (-10, 5).
            _dragPointerOffset = (Vector2)_rt.position - eventData.position;

            // ★ここがポイント：スタート/エンド限定の並び替え
            _editDialog.BeginReorder_EndsOnly(this, _originalSiblingIndex, _le.preferredHeight);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_editDialog != null && _editDialog.IsDeleteMode) return;
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (_editDialog == null) return;

            _rt.position = eventData.position + _dragPointerOffset;

            // ★マウス位置で「最近はしごへスナップ」
            _editDialog.UpdateReorder_EndsOnly(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_editDialog != null && _editDialog.IsDeleteMode) return;
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (_editDialog == null) return;

            // Layout, raycasts, alpha and scale are restored before EndReorder_EndsOnly, so the
            // dialog finalises a row that is back in normal layout.
            _le.ignoreLayout = false;
            _cg.blocksRaycasts = true;
            _cg.alpha = _originalAlpha;
            transform.localScale = _originalScale;

            // ★最後の _editDialog.currentLadderIndex を親に反映して確定
            _editDialog.EndReorder_EndsOnly(this);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_editDialog != null)
                _editDialog.OnPlayNoteDown(Midi);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_editDialog != null)
                _editDialog.OnPlayNoteUp();
        }

        /// <summary>
        /// Leaving the row ends playback through the dialog's sequence release call, not the note
        /// release one.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_editDialog != null)
                _editDialog.OnPlaySequenceUp();
        }
    }
}
