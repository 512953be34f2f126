/*
 * Lets the user pick a chord sequence in the 3D scene and confirm its deletion, or delete all
 * sequences through a separate confirm panel. While the panel is showing, Update reads the mouse
 * every frame. If the pointer is inside the panel rect, not over a UI button, and a physics ray
 * from the world camera hits a SequenceButton collider, that sequence is selected on hover or on
 * click, depending on items.isClickOnlyPlayable. Selecting spawns a confirm dialog at the cursor,
 * clamped inside the panel, and disables Delete All until the dialog goes away. OnDeleteSequence
 * and the Yes/No buttons resolve the dialogs; afterwards selection is held off for a few frames,
 * until the mouse button is released, and until the pointer leaves the sequence area, so the click
 * that answered a dialog does not pick a sequence again.
 */
using System.Collections.Generic;
using AudioManager;
using Panels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ChordSequencer
{
    /// <summary>シーケンスを選んで確認ダイアログを出し、1つずつ、または全部を削除する</summary>
    [RequireComponent(typeof(Panel))]
    [RequireComponent(typeof(RectTransform))]
    public class DeletePanel : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] Panel deletePanel;
        [SerializeField] ChordSequencerDirector chordSequencerDirector;
        [SerializeField] GameObject deleteAllConfirmPanel;
        [SerializeField] Button deleteAllButton;
        [SerializeField] GameObject deleteConfirmPrefab;
        [SerializeField] Items items;
        /// <summary>
        /// Added to the cursor position in the parent's local space, so by default the dialog
        /// starts 16px right of and 16px below the pointer before clamping.
        /// </summary>
        [SerializeField] Vector2 confirmOffsetPx = new Vector2(16f, -16f);

        [Header("UI Click Area")]
        [SerializeField] RectTransform deletePanelRect; // このパネルRectTransform
        /// <summary>
        /// The same camera is passed to both the panel hit test and the screen-to-local conversion.
        /// </summary>
        [SerializeField] Camera uiCamera; // Overlayだと null(Inspectorで明示するのが安全)

        [Header("DeleteConfirm Placement")]
        [SerializeField] RectTransform deleteConfirmParent;

        /// <summary>
        /// Non-null while a single-sequence confirm dialog exists; IsConfirmOpen and
        /// DestroyDeleteConfirmIfExists both depend on it.
        /// </summary>
        DeleteConfirmPanel _deleteConfirmPanel;
        RectTransform _deleteConfirmRect;

        [Header("3D Raycast")]
        [SerializeField] Camera worldCamera; // Worldカメラ
        /// <summary>
        /// ~0 sets every bit, so by default the ray can hit colliders on all layers.
        /// </summary>
        [SerializeField] LayerMask hitMask = ~0;
        [SerializeField] float maxDistance = 500f;

        /// <summary>
        /// GameObject of the sequence chosen for deletion. It is cleared on every resolve path so a
        /// later answer cannot reuse it.
        /// </summary>
        GameObject _sequence;
        /// <summary>
        /// Last SequenceButton under the pointer; in hover mode, a change in this value is what
        /// triggers selection.
        /// </summary>
        SequenceButton _lastHoveredSequence;
        /// <summary>
        /// Re-entrancy guard that is set while a confirm answer is being processed.
        /// </summary>
        bool _isResolvingConfirm;
        /// <summary>
        /// Set by SuppressSequenceSelectionUntilPointerUp and cleared lazily in
        /// IsSequenceSelectionSuppressed once their conditions no longer hold.
        /// </summary>
        bool _suppressSequenceSelectionUntilPointerUp;
        bool _suppressHoverSelectionUntilPointerLeavesSequence;
        /// <summary>
        /// Last frame on which selection is ignored; -1 blocks nothing because Time.frameCount is
        /// never negative.
        /// </summary>
        int _ignoreSequenceSelectionUntilFrame = -1;

        /// <summary>パネルの表示・非表示を切り替える</summary>
        public void Init()
        {
            // The sound played and the Delete All refresh depend on whether this call is opening
            // or closing the panel.
            if (!deletePanel.isShowing)
            {
                SEManager.Instance.Play("SE/PushDesitionButton29");
                SetDeleteAllButtonEnable();
            }
            else
            {
                SEManager.Instance.Play("SE/Cancel4");
            }

            deletePanel.SetVisible(!deletePanel.isShowing);

            // When the panel reads as hidden after the toggle, the dialog and the selection state
            // are cleared so that reopening starts fresh.
            if (!deletePanel.isShowing)
            {
                DestroyDeleteConfirmIfExists();
                _lastHoveredSequence = null;
                _sequence = null;
            }
        }

        void Awake()
        {
            // Fallbacks: the panel's own rect serves for both hit testing and dialog placement,
            // and Camera.main serves for ray picking.
            if (deletePanelRect == null) // Inspectorでの設定を推奨
            {
                deletePanelRect = GetComponent<RectTransform>();
            }

            if (deleteConfirmParent == null) // Inspectorでの設定を推奨
            {
                deleteConfirmParent = deletePanelRect;
            }

            if (worldCamera == null)
            {
                worldCamera = Camera.main;
            }

            // The delete-all confirm starts hidden; IsConfirmOpen also reads its active state.
            deleteAllConfirmPanel.SetActive(false);
        }

        public void SetDeleteAllButtonEnable()
        {
            // Delete All is usable only while GetExsistSequence returns true.
            deleteAllButton.interactable = chordSequencerDirector.GetExsistSequence();
        }

        void Update()
        {
            // Picking reads the Input System mouse; without one, Update does nothing.
            var mouse = Mouse.current;
            if (mouse == null) return;

            // パネルが表示されていない場合は、何もしない
            if (!deletePanel.isShowing)
            {
                return;
            }

            // Each early exit below clears _lastHoveredSequence, so coming back to the same
            // sequence later counts as a new hover.
            if (IsSequenceSelectionSuppressed())
            {
                _lastHoveredSequence = null;
                return;
            }

            Vector2 screenPos = mouse.position.ReadValue();

            // 1) まず「3Dをpickするのは、パネルの中だけ」
            if (!IsPointerOnPanel(screenPos))
            {
                _lastHoveredSequence = null;
                return;
            }

            // 2) パネルの中だけでも「ボタン(UI)の上ならSkip」
            if (IsPointerOverUIButton(screenPos))
            {
                _lastHoveredSequence = null;
                return;
            }

            // 妥当な画面location情報がある場合、3Dのpick開始
            if (!TryPick3D(screenPos, out var hit))
            {
                _lastHoveredSequence = null;
                return;
            }

            // rayが当たったものがSequenceButtonでない場合
            if (!hit.collider.TryGetComponent<SequenceButton>(out var seq))
            {
                _lastHoveredSequence = null;
                return;
            }

            // The hover is recorded before the dialog check, but nothing is selected while any
            // confirm is open.
            bool isNewHover = seq != _lastHoveredSequence;
            _lastHoveredSequence = seq;

            if (IsConfirmOpen())
            {
                return;
            }

            // クリック限定でなければホバーで、クリック限定ならクリックで選択する
            bool shouldSelect = items != null && !items.isClickOnlyPlayable
                ? isNewHover
                : mouse.leftButton.wasPressedThisFrame;
            // The ternary binds after &&. Hover mode needs items assigned and not click-only, and
            // then selects only when the hovered sequence changes; otherwise, including when items
            // is null, selection needs a left press in this frame.
            if (!shouldSelect)
            {
                return;
            }

            SelectSequenceForDelete(seq, screenPos);
        }

        bool IsConfirmOpen()
        {
            // Counts as open while an answer is being processed, while the delete-all panel is
            // active, or while a single-sequence dialog exists.
            return _isResolvingConfirm || deleteAllConfirmPanel.activeSelf || _deleteConfirmPanel != null;
        }

        bool IsSequenceSelectionSuppressed()
        {
            // Checks run in order. The two pointer flags are cleared here only after their
            // condition has ended, so they stay set while suppression is still in effect.
            if (_isResolvingConfirm)
            {
                return true;
            }

            // Example: suppression at frame 100 sets the limit to 104, so frames 100 through 104
            // are blocked.
            if (Time.frameCount <= _ignoreSequenceSelectionUntilFrame)
            {
                return true;
            }

            if (_suppressSequenceSelectionUntilPointerUp)
            {
                var mouse = Mouse.current;
                if (mouse != null && mouse.leftButton.isPressed)
                {
                    return true;
                }
                _suppressSequenceSelectionUntilPointerUp = false;
            }

            // Hover suppression ends only once the pointer is off every panel button and off every
            // SequenceButton collider, so resting on the sequence that was just answered does not
            // select it again.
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

        bool IsPointerOverSequenceSelectionArea()
        {
            var mouse = Mouse.current;
            if (mouse == null) return false;

            Vector2 screenPos = mouse.position.ReadValue();
            if (!IsPointerOnPanel(screenPos))
            {
                return false;
            }

            // A UI button inside the panel counts as part of the area, which keeps hover
            // suppression on while the pointer is still on a dialog button.
            if (IsPointerOverUIButton(screenPos))
            {
                return true;
            }

            return TryPick3D(screenPos, out var hit) && hit.collider.TryGetComponent<SequenceButton>(out _);
        }

        void SuppressSequenceSelectionUntilPointerUp()
        {
            _suppressSequenceSelectionUntilPointerUp = true;
            _suppressHoverSelectionUntilPointerLeavesSequence = true;
            // frameCount + 4 blocks the current frame and the next four, whatever the other two
            // flags say.
            _ignoreSequenceSelectionUntilFrame = Time.frameCount + 4;
            _lastHoveredSequence = null;
        }

        /// <summary>
        /// Public entry to the same suppression for callers outside this class.
        /// </summary>
        public void SuppressSequenceSelectionAfterConfirmButton()
        {
            SuppressSequenceSelectionUntilPointerUp();
        }

        /// <summary>
        /// Event-driven hover path. It acts only in hover mode and applies the same suppression and
        /// confirm checks as Update.
        /// </summary>
        public void OnSequencePointerEntered(SequenceButton seq, Vector2 screenPos)
        {
            if (!deletePanel.isShowing || items == null || items.isClickOnlyPlayable)
            {
                return;
            }

            if (seq == null || IsSequenceSelectionSuppressed() || IsConfirmOpen())
            {
                return;
            }

            _lastHoveredSequence = seq;
            SelectSequenceForDelete(seq, screenPos);
        }

        void SelectSequenceForDelete(SequenceButton seq, Vector2 screenPos)
        {
            Debug.Log($"Picked: {seq.name}");

            _sequence = seq.gameObject; // visibleなSequence3Dオブジェクト

            // マウスのスクリーン座標を渡す（UIの出し方が Screen Space - Camera 前提）
            DestroyDeleteConfirmIfExists();
            ShowDeleteConfirmAtScreenPos(screenPos, seq.chordName);
        }

        /// <summary>
        /// Converts the screen point into deletePanelRect's local space, adds confirmOffsetPx,
        /// forces layout so the dialog's size is final, and then clamps. That space is the dialog's
        /// parent when deleteConfirmParent keeps its Awake default.
        /// </summary>
        void ShowDeleteConfirmAtScreenPos(Vector2 screenPos, string chordName)
        {
            var go = Instantiate(deleteConfirmPrefab, deleteConfirmParent);
            _deleteConfirmPanel = go.GetComponentInChildren<DeleteConfirmPanel>();
            _deleteConfirmRect = go.GetComponent<RectTransform>();
            // Delete All stays disabled until DestroyDeleteConfirmIfExists evaluates it again.
            deleteAllButton.interactable = false;

            if (_deleteConfirmPanel != null)
            {
                _deleteConfirmPanel.Init(chordName, this);
            }

            // 1) Screen座標 → parent Rect内のローカル座標へ変換
            // ※ CanvasがScreen Space - Camera/Overlayで、RectTransformUtilityに渡すcameraが正しい必要あり
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    deletePanelRect, /* 親rect */
                    screenPos,
                    uiCamera,
                    out Vector2 desiredAnchoredPos))
            {
                // If the point cannot be mapped, the dialog starts at the rect origin plus the
                // offset.
                desiredAnchoredPos = Vector2.zero;
            }
            desiredAnchoredPos += confirmOffsetPx;
            _deleteConfirmRect.anchoredPosition = desiredAnchoredPos;

            // 3) サイズが確定してから clamp したいので、レイアウトを強制的に更新
            Canvas.ForceUpdateCanvases();

            // 4) 親rect内に収まるように anchoredPosition を clamp
            Vector2 clamped = ClampAnchoredPosInsideBoundary(
                deletePanelRect,
                _deleteConfirmRect,
                desiredAnchoredPos
            );

            _deleteConfirmRect.anchoredPosition = clamped;
        }

        /// <summary>
        /// Example: a boundary spanning x from -400 to 400 and a child 200 wide with pivot 0.5 give
        /// minX -300 and maxX 300, so a desired x of 350 becomes 300.
        /// </summary>
        static Vector2 ClampAnchoredPosInsideBoundary(RectTransform boundaryRect, RectTransform childRect, Vector2 desiredAnchoredPos)
        {
            // boundaryのローカル矩形（anchoredPositionの親space基準で使う）
            Rect boundaryLocal = boundaryRect.rect;

            // 子rectのサイズ
            Vector2 childSize = childRect.rect.size;

            // childPivot（位置判定に使う）
            Vector2 pivot = childRect.pivot;

            // childがboundary内に入るためのanchoredPos範囲を、
            // pivotの意味 + rect.min/max を使って計算する
            float minX = boundaryLocal.xMin + childSize.x * pivot.x;
            float maxX = boundaryLocal.xMax - childSize.x * (1f - pivot.x);

            float minY = boundaryLocal.yMin + childSize.y * pivot.y;
            float maxY = boundaryLocal.yMax - childSize.y * (1f - pivot.y);

            float x = Mathf.Clamp(desiredAnchoredPos.x, minX, maxX);
            float y = Mathf.Clamp(desiredAnchoredPos.y, minY, maxY);

            return new Vector2(x, y);
        }

        /// <summary>
        /// Destroys the dialog's GameObject and re-evaluates Delete All. It does nothing when no
        /// dialog exists, so every close path can call it.
        /// </summary>
        void DestroyDeleteConfirmIfExists()
        {
            if (_deleteConfirmPanel != null)
            {
                // ダイアログを閉じるときにdestroyする
                Destroy(_deleteConfirmPanel.gameObject);
                _deleteConfirmPanel = null;
                _deleteConfirmRect = null;
                SetDeleteAllButtonEnable();
            }
        }

        /// <summary>
        /// Runs a full EventSystem raycast; any hit whose object or one of its ancestors has a
        /// Button counts, the dialog's own buttons included. Without an EventSystem it reports no
        /// button.
        /// </summary>
        bool IsPointerOverUIButton(Vector2 screenPos)
        {
            if (EventSystem.current == null) return false;

            var ped = new PointerEventData(EventSystem.current);
            ped.position = screenPos;

            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, results);

            for (int i = 0; i < results.Count; i++)
            {
                if (results[i].gameObject.GetComponentInParent<Button>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        bool IsPointerOnPanel(Vector2 screenPos)
        {
            if (deletePanelRect == null) return false; // deletePanelRect が未割り当て

            // Overlay のとき uiCamera は null
            return RectTransformUtility.RectangleContainsScreenPoint(
                deletePanelRect,
                screenPos,
                uiCamera
            );
        }

        bool TryPick3D(Vector2 screenPos, out RaycastHit hit)
        {
            hit = default;

            if (worldCamera == null) return false;

            Ray ray = worldCamera.ScreenPointToRay(screenPos);
            // Triggers are ignored, so only non-trigger colliders within maxDistance on hitMask
            // layers can be picked.
            return Physics.Raycast(ray, out hit, maxDistance, hitMask, QueryTriggerInteraction.Ignore);
        }


        /// <summary>
        /// Resolves the single-sequence dialog: true deletes the stored sequence through the
        /// director, and false only closes the dialog.
        /// </summary>
        public void OnDeleteSequence(bool isDelete)
        {
            // A second answer that arrives while one is being processed is dropped.
            if (_isResolvingConfirm)
            {
                return;
            }

            Debug.Log($"OnDeleteSequence: {isDelete}");
            _isResolvingConfirm = true;
            SuppressSequenceSelectionUntilPointerUp();
            try
            {
                // The selection is taken and cleared before deleting, so even if the director
                // throws, the same sequence is not kept for a later answer.
                var sequence = _sequence;
                _sequence = null;
                if (isDelete && sequence != null)
                {
                    chordSequencerDirector.OnSequenceDeleted(sequence);
                    SetDeleteAllButtonEnable();
                }
            }
            finally
            {
                // Always runs: it closes the dialog, resets hover tracking and releases the guard.
                DestroyDeleteConfirmIfExists();
                _lastHoveredSequence = null;
                _isResolvingConfirm = false;
            }
        }

        /// <summary>
        /// Handles the delete-all flow by branching on the clicked button's GameObject name.
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            // クリックされたボタンのGameObject名で場合分け
            switch (button.name)
            {
                case "DeleteAllButton":
                    // Delete All is refused while selection is suppressed or any confirm is open,
                    // so it cannot stack on top of a single-sequence dialog.
                    if (IsSequenceSelectionSuppressed() || IsConfirmOpen())
                    {
                        break;
                    }
                    SEManager.Instance.Play("SE/PushDesitionButton29");
                    // The single selection is dropped so that a later single-sequence answer
                    // cannot act on it.
                    _sequence = null;
                    deleteAllConfirmPanel.SetActive(true);
                    break;
                case "YesButton":
                    // Follows the same guard-and-suppress pattern as OnDeleteSequence; the guard
                    // is released in finally even if deletion throws.
                    if (_isResolvingConfirm)
                    {
                        break;
                    }
                    _isResolvingConfirm = true;
                    SuppressSequenceSelectionUntilPointerUp();
                    try
                    {
                        chordSequencerDirector.OnAllSequenceDeleted();
                        _sequence = null;
                        SetDeleteAllButtonEnable();
                        deleteAllConfirmPanel.SetActive(false);
                        // Any single-sequence dialog still open is removed as well, since its
                        // sequence may no longer exist.
                        DestroyDeleteConfirmIfExists();
                    }
                    finally
                    {
                        _lastHoveredSequence = null;
                        _isResolvingConfirm = false;
                    }
                    break;
                case "NoButton":
                    // Cancelling also suppresses selection, so the No click does not pick the
                    // sequence under the cursor.
                    SuppressSequenceSelectionUntilPointerUp();
                    _sequence = null;
                    SEManager.Instance.Play("SE/Cancel4");
                    deleteAllConfirmPanel.SetActive(false);
                    break;
                default:
                    break;
            }
        }
    }
}
