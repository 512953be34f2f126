/*
 * Lets a UI element be dragged while keeping it fully inside its parent Canvas. Awake caches the
 * element's RectTransform and the Canvas rect. OnBeginDrag records the gap between the element's
 * anchored position and the pointer in Canvas-local space. Each OnDrag then places the element at
 * the pointer plus that gap, so the element does not jump to the pointer, and clamps it to the
 * Canvas bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    // 変数
    private RectTransform rectTransform;
    private RectTransform canvasRect;
    private Canvas canvas;

    private Vector2 offset;

    // 起動時に実行(アタッチされているUIを取得)
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        // Requires a Canvas on this object or one of its ancestors; otherwise canvas is null at
        // this point.
        canvasRect = canvas.GetComponent<RectTransform>();
    }

    // ドラッグ開始時
    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 pointerLocalPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect,
            eventData.position,
            eventData.pressEventCamera,
            out pointerLocalPos);

        // RectTransform.pivot と anchoredPosition は
        // 内部の参照用Rectの左上を原点とした座標で表されています
        // ScreenPointToLocalPointInRectangle はCanvasの中心が原点になっているので
        // そのズレ分の補正を引いた状態で、オフセットを入れておきます
        offset = (rectTransform.anchoredPosition - pointerLocalPos);
    }

    // ドラッグ中
    public void OnDrag(PointerEventData eventData)
    {
        Vector2 pointerLocalPos;

        // カーソル(画面上2次元座標)の情報をUIで扱いやすい情報に変換
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect, eventData.position, eventData.pressEventCamera, out pointerLocalPos))
        {
            // ローカル座標+オフセットを移動先の座標に入れておきます
            var objectPos = pointerLocalPos + offset;

            // ドラッグ対象の現在のRectサイズを取得
            var myRect = rectTransform.rect.size;
            // ドラッグ対象のCanvas内でのRectサイズを取得
            var canvasRectSize = canvasRect.rect.size;

            // 内部参照用Rectの中心が原点になってしまうので
            // ドラッグの範囲制限をかける為に、オブジェクトの長さ分を半分に割って加算減算をする
            var revisionXl = -canvasRectSize.x / 2f + myRect.x / 2f;
            // These limits hold when anchoredPosition is measured from the Canvas center, that is,
            // with centered anchors and pivot. For example, an 800-wide Canvas and a 200-wide
            // element allow x from -300 to 300.
            var revisionXr = canvasRectSize.x / 2f - myRect.x / 2f;

            var revisionYt = -canvasRectSize.y / 2f + myRect.y / 2f;
            var revisionYb = canvasRectSize.y / 2f - myRect.y / 2f;

            // 移動範囲を制限する
            objectPos.x = Mathf.Clamp(objectPos.x, revisionXl, revisionXr);
            // The same half-size margin applies vertically, so the element's top and bottom edges
            // stay inside the Canvas.
            objectPos.y = Mathf.Clamp(objectPos.y, revisionYt, revisionYb);
            // オブジェクトを移動する
            rectTransform.anchoredPosition = objectPos;
        }
    }
}
