/*
 * Draws a 3D object as a mouse cursor. A dedicated orthographic camera renders into a runtime
 * RenderTexture that a RawImage displays. Each frame the mouse position is mapped through the
 * image rect into that texture's pixel space, then into world space, to place the active object.
 * Objects are looked up by name from the serialized array: SetCursor3D_Object activates one and
 * RemoveCursor3D_Object hides it. Before each canvas render, the camera is refitted to the image's
 * size, and the texture is recreated only when its pixel dimensions change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Cursor3D
{
    public class Cursor3D_Drawer : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private GameObject[] cursor3D_Objects;
        
        [Header("References")]
        [SerializeField] private Camera cursor3D_Camera;
        [SerializeField] private RectTransform cursor3D_ImageRect;
        [SerializeField] private RawImage cursor3D_Image;
        [SerializeField] private Canvas canvas; // オプション：手動で指定可能

        [Header("Options")]
        [Tooltip("生成するRenderTextureの最大辺。大きすぎると重いため制限する。")]
        [SerializeField] private int maxRTSize = 2048;

        [Header("Parameter")]
        public float cursor3D_PositionZ = 1500.0f;

        private RenderTexture runtimeRT;

        // 変更検知用
        private int _lastPixelW = -1;
        private int _lastPixelH = -1;
        private Vector2 _lastRectSize = Vector2.zero;

        /// <summary>
        /// Keyed by GameObject name. When names are duplicated, the later array entry wins.
        /// </summary>
        private Dictionary<string, GameObject> _objDic = new Dictionary<string, GameObject>();
        private GameObject _cursor3D_Obj;
        private Vector2 _adjustPosition;

        private void Awake()
        {
            foreach (var obj in cursor3D_Objects)
            {
                _objDic[obj.name] = obj;
                obj.SetActive(false);
            }
        }

        public void SetCursor3D_Object(string cursor3D_ObjName, Vector2 adjustPotision, float scaleRatio = 1.0f)
        {
            RemoveCursor3D_Object();  // 一旦既存オブジェクトを削除する
            _adjustPosition = adjustPotision;
            // An unknown name throws here, after the previous object has already been hidden.
            _cursor3D_Obj = _objDic[cursor3D_ObjName];
            _cursor3D_Obj.SetActive(true);
            _cursor3D_Obj.GetComponent<Transform>().localScale = Vector3.one * scaleRatio;
            _cursor3D_Obj.GetComponent<Transform>().localPosition = new Vector3(0, 0, cursor3D_PositionZ);
            cursor3D_Image.gameObject.SetActive(true);
        }

        public void RemoveCursor3D_Object()
        {
            // Unity's null check also treats a destroyed object as absent.
            if (!_cursor3D_Obj) return;
            _cursor3D_Obj.SetActive(false);
            _cursor3D_Obj = null;
            cursor3D_Image.gameObject.SetActive(false);
        }

        private void Reset()
        {
            // エディタで自動的に Canvas をキャッシュ（編集時の参考用）
            if (canvas == null && cursor3D_ImageRect != null)
                canvas = cursor3D_ImageRect.GetComponentInParent<Canvas>();
        }

        private void OnEnable()
        {
            Canvas.willRenderCanvases += OnCanvasWillRender;
        }

        private void OnDisable()
        {
            Canvas.willRenderCanvases -= OnCanvasWillRender;
            if (_cursor3D_Obj)
            {
                _cursor3D_Obj.SetActive(false);
                _cursor3D_Obj = null;
            }
        }

        private void Start()
        {
            if (canvas == null && cursor3D_ImageRect != null)
                canvas = cursor3D_ImageRect.GetComponentInParent<Canvas>();

            // Forced, so the camera and texture are set up even though no size change has been
            // detected yet.
            UpdateCursor3D_CameraAndRTIfNeeded(force: true);
        }

        private void Update()
        {
            // Skips when no cursor is set or no mouse device exists.
            if (!_cursor3D_Obj || Mouse.current == null) return;

            // 画面スクリーン座標（左下原点）
            Vector2 screenPos = Mouse.current.position.ReadValue();

            // screenPoint から RectTransform のローカル座標を取る（正しくカメラを渡す）
            Camera uiCam = (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
            Vector2 localPoint;
            // cursor3D_ImageRect は UI スペース（中央が0, 寸法 = rect.size）
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(cursor3D_ImageRect, screenPos, uiCam, out localPoint))
            {
                // local (-w/2 .. w/2, -h/2 .. h/2) を (0..w, 0..h)（PNG左下原点に合わせる）へ
                Vector2 size = cursor3D_ImageRect.rect.size;
                float scale = canvas.scaleFactor;
                float localPxX = (localPoint.x + size.x / 2f) * scale;
                float localPxY = (localPoint.y + size.y / 2f) * scale;

                // RTピクセル空間へ変換（RTの幅は既に scaleFactor を反映している）
                int rtW = runtimeRT.width;
                int rtH = runtimeRT.height;

                // Rescales from display pixels to texture pixels, which differ when the texture
                // was clamped. For example, a 400-wide rect at scale 1.5 is 600 pixels; with a
                // 512-wide texture, local pixel 600 maps to 600*512/600 = 512.
                float rtX = localPxX * (rtW / (size.x * scale));
                float rtY = localPxY * (rtH / (size.y * scale));

                // RTピクセルからカメラワールド座標へ（カメラはUI平面にあるので nearClipPlane のZで変換）
                Vector3 rtScreen = new Vector3(rtX, rtY, cursor3D_Camera.nearClipPlane);
                Vector3 worldCenter = cursor3D_Camera.ScreenToWorldPoint(rtScreen);

                _cursor3D_Obj.transform.position = new Vector3(worldCenter.x + _adjustPosition.x, worldCenter.y + _adjustPosition.y, _cursor3D_Obj.transform.position.z);
            }
        }

        /// <summary>
        /// Canvas がレンダ直前に呼ばれるので、ここで RT を更新する
        /// </summary>
        private void OnCanvasWillRender()
        {
            UpdateCursor3D_CameraAndRTIfNeeded(force: false);
        }

        /// <summary>
        /// カメラ位置／範囲／アスペクトと RenderTexture を更新する（必要な場合のみ）
        /// </summary>
        private void UpdateCursor3D_CameraAndRTIfNeeded(bool force)
        {
            // A missing reference skips the update silently.
            if (cursor3D_Camera == null || cursor3D_ImageRect == null || cursor3D_Image == null)
                return;

            // Canvas を取得（未キャッシュの場合）
            if (canvas == null)
            {
                canvas = cursor3D_ImageRect.GetComponentInParent<Canvas>();
                if (canvas == null)
                {
                    Debug.LogWarning("[Cursor3D_Drawer] Canvas not found in parents.");
                    return;
                }
            }

            // UI 上の表示サイズ
            Vector2 localSize = cursor3D_ImageRect.rect.size;
            float scale = canvas.scaleFactor;

            // 使用するRTピクセルサイズ（実スクリーンピクセルに合わせる）
            int newPixelWidth = Mathf.Max(1, Mathf.RoundToInt(localSize.x * scale));
            int newPixelHeight = Mathf.Max(1, Mathf.RoundToInt(localSize.y * scale));

            // The rect size is compared as well, so a rect change that rounds to the same pixel
            // count still refits the camera.
            if (!force && newPixelWidth == _lastPixelW && newPixelHeight == _lastPixelH && localSize == _lastRectSize)
            {
                return; // 変更なし
            }

            // サイズ・位置更新を記録
            _lastPixelW = newPixelWidth;
            _lastPixelH = newPixelHeight;
            _lastRectSize = localSize;

            // RT サイズが GPU 最大を超えないようにクランプ
            int deviceMax = SystemInfo.maxTextureSize;
            // For example, maxRTSize 2048 on a device allowing 16384 gives 2048 per side.
            int clamp = Mathf.Min(maxRTSize, deviceMax);
            int rtW = Mathf.Clamp(newPixelWidth, 1, clamp);
            int rtH = Mathf.Clamp(newPixelHeight, 1, clamp);

            // カメラをオルソにしておく（UI の真正面から撮ることを期待）
            cursor3D_Camera.orthographic = true;

            // オルソサイズとアスペクト: UI の表示サイズに合わせる
            cursor3D_Camera.orthographicSize = localSize.y / 2;
            cursor3D_Camera.aspect = localSize.x / localSize.y;

            // カメラ位置はUIのワールド座標のXY中心へ、Zは既存を維持
            Vector3 uiPos = cursor3D_ImageRect.position;
            cursor3D_Camera.transform.position = new Vector3(uiPos.x, uiPos.y, cursor3D_Camera.transform.position.z);

            // RT を必要なら作り直す
            if (runtimeRT == null || runtimeRT.width != rtW || runtimeRT.height != rtH)
            {
                if (runtimeRT != null)
                {
                    // 既存を解放
                    if (cursor3D_Camera.targetTexture == runtimeRT)
                        cursor3D_Camera.targetTexture = null;
                    if (cursor3D_Image.texture == runtimeRT)
                        cursor3D_Image.texture = null;

                    runtimeRT.Release();
                    Destroy(runtimeRT);
                    runtimeRT = null;
                }

                // Depth 0 creates the texture without a depth buffer.
                runtimeRT = new RenderTexture(rtW, rtH, 0, RenderTextureFormat.ARGB32)
                {
                    useMipMap = false,
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp,
                    anisoLevel = 0
                };

                runtimeRT.Create();

                // カメラとRawImageに割り当て
                cursor3D_Camera.targetTexture = runtimeRT;
                cursor3D_Image.texture = runtimeRT;

                // デバッグ出力（確認用）
                Debug.Log($"[Cursor3D_Drawer] Recreated runtime RT: {rtW}x{rtH} (scaleFactor={scale}, localSize={localSize})");
            }
            else
            {
                // サイズが変わらないなら bindも確認
                if (cursor3D_Camera.targetTexture != runtimeRT)
                    cursor3D_Camera.targetTexture = runtimeRT;
                if (cursor3D_Image.texture != runtimeRT)
                    cursor3D_Image.texture = runtimeRT;
            }
        }

        private void OnDestroy()
        {
            // 安全にRTを破棄
            if (runtimeRT != null)
            {
                // Each reference is null-checked, because the camera or the image may be destroyed
                // before this component.
                if (cursor3D_Camera != null && cursor3D_Camera.targetTexture == runtimeRT)
                    cursor3D_Camera.targetTexture = null;
                if (cursor3D_Image != null && cursor3D_Image.texture == runtimeRT)
                    cursor3D_Image.texture = null;

                runtimeRT.Release();
                Destroy(runtimeRT);
                runtimeRT = null;
            }
            _objDic.Clear();
            _objDic = null;
        }
    }
}
