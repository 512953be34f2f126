// Stand-in for UnityEngine.UI: graphics (Image, RawImage), canvases, canvas groups, layout
// components, and the selectables (Button, Toggle, Slider) with their events. Nothing is drawn;
// Graphic.HitTest finds what lies under a screen point.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
        /// <summary>
        /// Does nothing, unlike Unity, which brings every canvas's layout and graphics up to date
        /// at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }

        public delegate void WillRenderCanvases();
        /// <summary>Raised once a frame after LateUpdate, before the canvases would be drawn.</summary>
        public static event WillRenderCanvases willRenderCanvases;
        internal static void SendWillRenderCanvases() => willRenderCanvases?.Invoke();
        internal static void ResetEvents() => willRenderCanvases = null;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            if (cam == null) { localPoint = rect.InverseTransformPoint(screenPoint); return true; }
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            var ray = cam.ScreenPointToRay(screenPoint);
            if (!plane.Raycast(ray, out float d)) { localPoint = Vector2.zero; return false; }
            localPoint = rect.InverseTransformPoint(ray.GetPoint(d));
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        private Color _color = Color.white;
        public virtual Color color { get => _color; set => _color = value; }
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>(true);
        public virtual void SetVerticesDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { }

        /// <summary>Builds the mesh as the renderer would, so code that fills it runs.</summary>
        public VertexHelper PopulateMesh() { var vh = new VertexHelper(); OnPopulateMesh(vh); return vh; }

        /// <summary>Is this graphic drawn and hit by a ray at the screen point?</summary>
        internal bool Hit(Vector2 screen)
        {
            if (!raycastTarget || !isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.blocksRaycasts) return false;
                if (g != null && g.ignoreParentGroups) break;
            }
            var cv = canvas;
            if (cv == null) return false;
            var root = cv.rootCanvas;
            var cam = root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screen, cam);
        }

        /// <summary>Graphics under the screen point, the one drawn last (on top) first.</summary>
        public static List<RaycastResult> HitTest(Vector2 screen)
        {
            // Only each graphic's rect is tested: Mask and RectMask2D clipping and sorting layers
            // play no part, and a canvas needs no GraphicRaycaster to be hit, unlike Unity's event
            // system.
            var hits = new List<(Graphic g, int order, int index)>();
            int i = 0;
            foreach (var root in FindObjectsByType<Canvas>(FindObjectsSortMode.None).Where(c => c.isRootCanvas))
                foreach (var g in root.GetComponentsInChildren<Graphic>())
                {
                    i++;
                    var cv = g.canvas;
                    int order = cv.overrideSorting || cv == root ? cv.sortingOrder : root.sortingOrder;
                    if (g.Hit(screen)) hits.Add((g, order, i));
                }
            return hits.OrderByDescending(h => h.order).ThenByDescending(h => h.index)
                .Select(h => new RaycastResult { gameObject = h.g.gameObject, screenPosition = screen, worldPosition = h.g.transform.position, sortingOrder = h.order }).ToList();
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
        private float _fill = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
    }
    public class Outline : Shadow { }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(1920, 1080);
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minHeight { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandHeight { get; set; } = true;
        public bool reverseArrangement { get; set; }
    }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing, and no layout group here arranges its children, so sizes and positions
        /// stay as set, unlike Unity, which recomputes the layout under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private bool _interactable = true;
        public bool interactable { get => _interactable; set => _interactable = value; }
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        /// <summary>Interactable, and no enclosing CanvasGroup forbids it.</summary>
        public bool IsInteractable()
        {
            if (!_interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
                if (g != null && g.ignoreParentGroups) break;
            }
            return true;
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        private bool _isOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public bool isOn { get => _isOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        private void Set(bool value, bool notify)
        {
            if (_isOn == value) return;
            _isOn = value;
            // The graphic is enabled or disabled here, unlike Unity, which fades its alpha and
            // leaves it enabled.
            if (graphic != null) graphic.enabled = value;
            if (notify) onValueChanged.Invoke(value);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        private float _value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public Direction direction { get; set; }
        public float value { get => _value; set => Set(value, true); }
        public float normalizedValue { get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, _value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        public void SetValueWithoutNotify(float v) => Set(v, false);
        private void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (_value == v) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsInteractable()) return;
            var rt = (RectTransform)transform;
            // The root canvas's worldCamera is used even for a screen-space overlay canvas, unlike
            // Unity, which takes the press event's camera, null for overlay.
            var canvasCam = GetComponentInParent<Canvas>()?.rootCanvas.worldCamera;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, canvasCam, out var local))
            {
                var r = rt.rect;
                bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
                float t = vertical ? Mathf.InverseLerp(r.yMin, r.yMax, local.y) : Mathf.InverseLerp(r.xMin, r.xMax, local.x);
                if (direction == Direction.RightToLeft || direction == Direction.TopToBottom) t = 1 - t;
                normalizedValue = t;
            }
        }
    }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
        /// <summary>
        /// Content moves only vertically and without limit, unlike Unity, which also scrolls
        /// horizontally and keeps content within its movement type's bounds.
        /// </summary>
        public virtual void OnScroll(PointerEventData data) { if (content != null) content.anchoredPosition -= new Vector2(0, data.scrollDelta.y * scrollSensitivity); }
    }

    /// <summary>Collects the vertices and triangles a graphic's OnPopulateMesh adds.</summary>
    public class VertexHelper : IDisposable
    {
        public readonly List<UIVertex> vertices = new List<UIVertex>();
        public readonly List<int> indices = new List<int>();
        public int currentVertCount => vertices.Count;
        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(UIVertex v) => vertices.Add(v);
        public void AddTriangle(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255) };
    }
}
