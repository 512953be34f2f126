/*
 * Shows or hides an edit panel and, while it is visible, turns the mouse position into a
 * selection. Each frame it casts a ray from the screen point into the 3D scene, and when the ray
 * hits a SequenceButton it opens one EditDialog beside the pointer for that sequence. Selection
 * happens on hover when items.isClickOnlyPlayable is false, and on a left click otherwise
 * (including when items is null). OnSequencePointerEntered offers a second hover route.
 * OnEditSequence and SuppressSequenceSelectionAfterDialogButton block selection after a dialog
 * button is used, so the same click cannot reopen a dialog on the sequence underneath.
 */
using Panels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ChordSequencer
{
    [RequireComponent(typeof(Panel))]
    [RequireComponent(typeof(RectTransform))]
    public class EditPanel : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private Panel editPanel;
        /// <summary>
        /// Instantiated under editDialogParent for each selection. Its root must carry a
        /// RectTransform and some child an EditDialog, because ShowEditDialogAtScreenPos reads
        /// both.
        /// </summary>
        [SerializeField] private GameObject editDialogPrefab;
        [SerializeField] private Items items;

        [Header("UI Click Area")]
        [SerializeField] private RectTransform editPanelRect;   // クリック許可範囲（EditPanel自身）
        [SerializeField] private Camera uiCamera;              // Overlayなら null

        [Header("DeleteConfirm Placement")]
        [SerializeField] private RectTransform editDialogParent; // 配置先（EditUI矩形/SafeArea）
        [SerializeField] private Vector2 dialogOffsetPx = new Vector2(16f, -16f);

        [Header("3D Raycast")]
        [SerializeField] private Camera worldCamera;
        /// <summary>
        /// The default ~0 covers every layer. TryPick3D ignores trigger colliders, so only solid
        /// colliders on these layers can be picked.
        /// </summary>
        [SerializeField] private LayerMask hitMask = ~0;
        [SerializeField] private float maxDistance = 500f;

        [SerializeField] private MidiStreamManager midiStreamManager;

        /// <summary>
        /// The one live dialog. While it is non-null, IsDialogOpen is true and new selections are
        /// refused in Update and OnSequencePointerEntered.
        /// </summary>
        EditDialog _editDialog;
        RectTransform _editDialogRect;

        SequenceButton _lastHoveredSequence;
        /// <summary>
        /// True only for the duration of OnEditSequence. It blocks re-entry there and counts as
        /// both "dialog open" and "selection suppressed".
        /// </summary>
        private bool _isResolvingDialog;

        /// <summary>
        /// Last frame number on which selection is ignored; -1 means no frame window is active.
        /// </summary>
        private int _ignoreSequenceSelectionUntilFrame = -1;
        /// <summary>
        /// Set together with the next flag by SuppressSequenceSelectionUntilPointerUp.
        /// IsSequenceSelectionSuppressed clears each flag the first time its condition stops
        /// holding.
        /// </summary>
        private bool _suppressSequenceSelectionUntilPointerUp;
        private bool _suppressHoverSelectionUntilPointerLeavesSequence;

        /// <summary>
        /// The sound is chosen from the visibility before the toggle. On hiding, the dialog is
        /// destroyed and the hover is forgotten, so after reopening the first sequence under the
        /// pointer counts as newly entered.
        /// </summary>
        public void Init()
        {
            if (editPanel.isShowing == false)
            {
                AudioManager.SEManager.Instance.Play("SE/PushDesitionButton29");
            }
            else
            {
                AudioManager.SEManager.Instance.Play("SE/Cancel4");
            }
            editPanel.SetVisible(!editPanel.isShowing);
            if(editPanel.isShowing == false)
            {
                DestroyEditDialogIfExists();
                _lastHoveredSequence = null;
            }
        }

        private void Awake()
        {
            if (editPanelRect == null)
                editPanelRect = GetComponent<RectTransform>();

            if (editDialogParent == null)
                editDialogParent = editPanelRect;

            if (worldCamera == null)
                worldCamera = Camera.main;
        }

        /// <summary>
        /// Each early return clears _lastHoveredSequence. Leaving a sequence for empty space, a UI
        /// button or the outside of the panel, then coming back, therefore counts as entering it
        /// again.
        /// </summary>
        void Update()
        {
            var mouse = Mouse.current;
            if (mouse == null)
                return;

            if (editPanel.isShowing == false)
                return;

            if (IsSequenceSelectionSuppressed())
            {
                _lastHoveredSequence = null;
                return;
            }

            Vector2 screenPos = mouse.position.ReadValue();

            if (!IsPointerOnPanel(screenPos))
            {
                _lastHoveredSequence = null;
                return;
            }

            // UI buttons drawn over the panel take priority over the 3D sequence behind them.
            if (IsPointerOverUIButton(screenPos))
            {
                _lastHoveredSequence = null;
                return;
            }

            if (!TryPick3D(screenPos, out RaycastHit hit))
            {
                _lastHoveredSequence = null;
                return;
            }

            if (!hit.collider.TryGetComponent<SequenceButton>(out var seq))
            {
                _lastHoveredSequence = null;
                return;
            }

            bool enteredNewSequence = seq != _lastHoveredSequence;
            _lastHoveredSequence = seq;

            // The hover is recorded before this check. Staying on the same sequence while a dialog
            // is open therefore is not a new entry once the dialog is gone, unless something else
            // nulls the hover.
            if (IsDialogOpen())
                return;

            // Hover mode (items set, isClickOnlyPlayable false) selects only on the first frame
            // over a different sequence. Otherwise the selection needs a left press in this very
            // frame while over the sequence.
            bool shouldSelect =
                items != null && items.isClickOnlyPlayable == false
                    ? enteredNewSequence
                    : mouse.leftButton.wasPressedThisFrame;

            if (!shouldSelect)
                return;

            SelectSequenceForEdit(seq, screenPos);
        }

        private bool IsDialogOpen()
        {
            return _isResolvingDialog || _editDialog != null;
        }

        /// <summary>
        /// The checks run in order and return at the first that applies. The pointer-up flag and
        /// the leave-sequence flag are only examined, and so only cleared, after the frame window
        /// has passed.
        /// </summary>
        private bool IsSequenceSelectionSuppressed()
        {
            if (_isResolvingDialog)
            {
                return true;
            }

            if (Time.frameCount <= _ignoreSequenceSelectionUntilFrame)
            {
                return true;
            }

            if (_suppressSequenceSelectionUntilPointerUp)
            {
                var pointer = Mouse.current;
                if (pointer != null && pointer.leftButton.isPressed)
                {
                    return true;
                }

                _suppressSequenceSelectionUntilPointerUp = false;
            }

            if (_suppressHoverSelectionUntilPointerLeavesSequence)
            {
                if (IsPointerOverSequenceSelectionArea())
                {
                    return true;
                }

                _suppressHoverSelectionUntilPointerLeavesSequence = false;
            }

            return false;
        }

        /// <summary>
        /// UI buttons on the panel count as part of the area. Hover suppression lifts only when the
        /// pointer reaches empty panel space, a non-sequence hit, or leaves the panel.
        /// </summary>
        private bool IsPointerOverSequenceSelectionArea()
        {
            var mouse = Mouse.current;
            if (mouse == null)
            {
                return false;
            }

            Vector2 screenPos = mouse.position.ReadValue();
            if (!IsPointerOnPanel(screenPos))
            {
                return false;
            }

            if (IsPointerOverUIButton(screenPos))
            {
                return true;
            }

            return TryPick3D(screenPos, out RaycastHit hit) &&
                hit.collider.TryGetComponent<SequenceButton>(out _);
        }

        /// <summary>
        /// Called at frame 100, this ignores selection through frame 104, then until the left
        /// button is up, then until the pointer leaves sequences.
        /// </summary>
        private void SuppressSequenceSelectionUntilPointerUp()
        {
            _suppressSequenceSelectionUntilPointerUp = true;
            _suppressHoverSelectionUntilPointerLeavesSequence = true;
            _ignoreSequenceSelectionUntilFrame = Time.frameCount + 4;
            _lastHoveredSequence = null;
        }

        public void SuppressSequenceSelectionAfterDialogButton()
        {
            SuppressSequenceSelectionUntilPointerUp();
        }

        /// <summary>
        /// Applies the same gates as Update's hover mode, plus a null check on seq. The caller
        /// supplies the screen position used to place the dialog.
        /// </summary>
        public void OnSequencePointerEntered(SequenceButton seq, Vector2 screenPos)
        {
            if (!editPanel.isShowing || items == null || items.isClickOnlyPlayable)
            {
                return;
            }

            if (seq == null || IsSequenceSelectionSuppressed() || IsDialogOpen())
            {
                return;
            }

            _lastHoveredSequence = seq;
            SelectSequenceForEdit(seq, screenPos);
        }

        /// <summary>
        /// Replaces any open dialog, so at most one exists at a time.
        /// </summary>
        private void SelectSequenceForEdit(SequenceButton seq, Vector2 screenPos)
        {
            Debug.Log("Picked: " + seq.name);

            DestroyEditDialogIfExists();
            ShowEditDialogAtScreenPos(screenPos, seq);
        }

        /// <summary>
        /// The screen point is converted into editPanelRect local space, shifted by dialogOffsetPx,
        /// then clamped. The clamp treats editPanelRect as the dialog's parent, which holds when
        /// editDialogParent keeps its default from Awake.
        /// </summary>
        void ShowEditDialogAtScreenPos(Vector2 screenPos, SequenceButton seq)
        {
            var dialogObj = Instantiate(editDialogPrefab, editDialogParent);
            _editDialog = dialogObj.GetComponentInChildren<EditDialog>();
            _editDialogRect  = dialogObj.GetComponent<RectTransform>();

            if (_editDialog != null)
                _editDialog.Init(seq, this, midiStreamManager, midiStreamManager.streamChannel);

            // まず「希望位置」を screenPos から求める
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                editPanelRect, screenPos, uiCamera, out var local))
            {
                // If the conversion fails, the dialog starts at the panel's pivot before the
                // offset is added.
                local = Vector2.zero;
            }

            // オフセットを足した「希望位置」
            local += dialogOffsetPx;

            // 一旦置いて、サイズを確定させる
            _editDialogRect.anchoredPosition = local;

            // レイアウト確定（sizeDeltaを使うなら特に）
            Canvas.ForceUpdateCanvases();

            // 画面外に出ないようにクランプ（EditDialog自身を含めるなら親boundaryでOK）
            Vector2 clamped = ClampAnchoredPosInsideBoundary(editPanelRect, _editDialogRect, local);
            _editDialogRect.anchoredPosition = clamped;
        }

        /// <summary>
        /// desiredAnchoredPos を boundaryRect 内に収めるよう補正した anchoredPos を返す。
        /// 前提: 子RectTransformの親は boundaryRect
        /// アンカー/ピボットは極力MiddleCenterであることが望ましい。
        /// </summary>
        static Vector2 ClampAnchoredPosInsideBoundary(
            RectTransform boundaryRect,
            RectTransform childRect,
            Vector2 desiredAnchoredPos)
        {
            // 親の矩形（pivot中心座標で）
            Rect pr = boundaryRect.rect;

            // 子の見た目サイズ（※回転は考慮しない）
            Vector2 cs = childRect.rect.size;

            // childRect のピボット（0..1）
            Vector2 cp = childRect.pivot;

            // childRect の外枠が boundary 内に収まる anchoredPos の範囲
            // （childRect がどこに pivot を持っていても外枠が boundary 内に収まるようにする）
            float minX = pr.xMin + cs.x * cp.x;
            // Example: a boundary spanning x -200..200 and a child 100 wide with pivot 0.5 give
            // minX -150 and maxX 150, so a desired x of 180 becomes 150.
            float maxX = pr.xMax - cs.x * (1f - cp.x);

            float minY = pr.yMin + cs.y * cp.y;
            float maxY = pr.yMax - cs.y * (1f - cp.y);


            float clampedX = Mathf.Clamp(desiredAnchoredPos.x, minX, maxX);
            float clampedY = Mathf.Clamp(desiredAnchoredPos.y, minY, maxY);

            return new Vector2(clampedX, clampedY);
        }



        /// <summary>
        /// A hit counts if any UI raycast result has a Button on itself or on one of its parents.
        /// </summary>
        bool IsPointerOverUIButton(Vector2 screenPos)
        {
            if (EventSystem.current == null) return false;

            var ped = new PointerEventData(EventSystem.current) { position = screenPos };
            var results = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, results);

            foreach (var r in results)
            {
                if (r.gameObject.GetComponentInParent<UnityEngine.UI.Button>() != null)
                    return true;
            }
            return false;
        }

        bool IsPointerOnPanel(Vector2 screenPos)
        {
            if (editPanelRect == null) return false;
            return RectTransformUtility.RectangleContainsScreenPoint(editPanelRect, screenPos, uiCamera);
        }

        /// <summary>
        /// Returns false when there is no world camera. Hits farther than maxDistance are ignored.
        /// </summary>
        bool TryPick3D(Vector2 screenPos, out RaycastHit hit)
        {
            hit = default;
            if (worldCamera == null) return false;

            Ray ray = worldCamera.ScreenPointToRay(screenPos);
            return Physics.Raycast(ray, out hit, maxDistance, hitMask, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Destroy takes effect later in the frame, but the fields are cleared now, so IsDialogOpen
        /// turns false at once.
        /// </summary>
        void DestroyEditDialogIfExists()
        {
            if (_editDialog != null)
            {
                Destroy(_editDialog.gameObject);
                _editDialog = null;
                _editDialogRect = null;
            }
        }

        /// <summary>
        /// Called when the dialog is finished with. Suppression is armed before the dialog is
        /// destroyed, so the press that triggered this cannot select the sequence beneath. The
        /// finally block resets the flag even if destruction throws.
        /// </summary>
        public void OnEditSequence()
        {
            if (_isResolvingDialog)
            {
                return;
            }

            _isResolvingDialog = true;
            SuppressSequenceSelectionUntilPointerUp();

            try
            {
                DestroyEditDialogIfExists();
            }
            finally
            {
                _lastHoveredSequence = null;
                _isResolvingDialog = false;
            }
        }
    }
}
