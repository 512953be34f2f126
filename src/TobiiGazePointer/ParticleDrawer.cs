/*
 * Moves a particle system to follow the mouse inside a RawImage that displays a runtime
 * RenderTexture drawn by a dedicated orthographic camera. UpdateParticleCameraAndRTIfNeeded sizes
 * that texture to the image's on-screen pixel size, capped by maxRTSize and the GPU limit, and
 * fits the camera's view to the image rect. It recreates the texture only when the size changes,
 * running forced from Start and again before each canvas render while enabled. Update maps the
 * mouse from screen space to image-local space, then to texture pixels and world space, and moves
 * the particle transform there. The on/off state is restored from and saved to the settings file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace TobiiGazePointer
{
    public class ParticleDrawer : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private Toggle particleToggle;

        [SerializeField]
        private Transform particleSys;

        [SerializeField]
        private Camera particleCamera;

        [SerializeField]
        private RectTransform particleImageRect;

        [SerializeField]
        private RawImage particleImage;

        [SerializeField]
        private Canvas canvas;

        [Header("Options")]
        [Tooltip("生成するRenderTextureの最大辺。大きすぎると重いため制限する。")]
        [SerializeField]
        private int maxRTSize = 2048;

        private bool _isParticle;

        /// <summary>
        /// −1 can never equal a computed size, which is always at least 1, so the first size check
        /// always proceeds.
        /// </summary>
        private int _lastPixelW = -1;
        private int _lastPixelH = -1;

        /// <summary>
        /// Compared as well because the pixel size can stay the same while the local rect changes,
        /// and the camera's orthographic size and aspect depend on the local rect.
        /// </summary>
        private Vector2 _lastRectSize = Vector2.zero;
        /// <summary>
        /// Owned by this component: it is released and destroyed whenever it is replaced and in
        /// OnDestroy.
        /// </summary>
        private RenderTexture runtimeRT;

        /// <summary>
        /// Editor callback that runs when the component is added or reset, filling in the canvas
        /// from the image's parents.
        /// </summary>
        private void Reset()
        {
            if (!canvas && particleImageRect)
                canvas = particleImageRect.GetComponentInParent<Canvas>();
        }

        /// <summary>
        /// The willRenderCanvases subscription is paired with the removal in OnDisable, so a
        /// disabled drawer stops resizing its texture.
        /// </summary>
        private void OnEnable()
        {
            // Canvasの再描画（サイズ変更・スケール変更）を監視して反映する
            Canvas.willRenderCanvases += OnCanvasWillRender;
        }

        private void OnDisable()
        {
            Canvas.willRenderCanvases -= OnCanvasWillRender;
        }

        private void Start()
        {
            if (!canvas && particleImageRect)
                canvas = particleImageRect.GetComponentInParent<Canvas>();

            // パーティクルのオン・オフを復元
            try
            {
                // Any load failure, such as a missing key or file, leaves particles off.
                _isParticle = ES3.Load<bool>("isParticle", "Settings.es3");
            }
            catch
            {
                _isParticle = false;
            }

            if (particleToggle) particleToggle.isOn = _isParticle;

            // 初期のRT作成
            UpdateParticleCameraAndRTIfNeeded(true);
        }

        /// <summary>
        /// ペンの切り替え
        /// </summary>
        /// <param name="isParticle">トグルの新しい値</param>
        public void OnIsParticleValueChanged(bool isParticle)
        {
            // The particle system and the image are activated together, so the image only shows
            // while particles are emitted.
            _isParticle = isParticle;
            if (particleSys) particleSys.gameObject.SetActive(isParticle);
            if (particleImage) particleImage.gameObject.SetActive(isParticle);

            // 引数をセーブ
            try
            {
                ES3.Save("isParticle", isParticle, "Settings.es3");
            }
            catch (IOException e)
            {
                Debug.LogWarning(e.Message);
            }
        }

        /// <summary>
        /// Relies on runtimeRT, which Start creates, and it bails out when the mouse falls outside
        /// the image's plane.
        /// </summary>
        private void Update()
        {
            if (!_isParticle || Mouse.current == null)
                return;

            // マウスのスクリーン座標を取得
            var screenPos = Mouse.current.position.ReadValue();

            // Canvasの描画モードによってカメラを扱い分け
            // Overlay の場合は null を渡す（Unity仕様）
            var screenCamera = canvas && canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;

            // スクリーン座標→RawImageのローカル座標（中心基準）
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(particleImageRect, screenPos, screenCamera,
                    out var localPos)) return;
            // scaleFactor とローカルサイズを使って RT 座標に変換
            var scaleFactor = canvas.scaleFactor;

            // 左下原点の座標にしてから scaleFactor を掛ける
            var x =
                (localPos.x
                 + particleImageRect.rect.size.x / 2f)
                * scaleFactor;
            // Adding half the rect size puts the origin at the bottom-left only when the pivot is
            // centred; multiplying by scaleFactor gives screen pixels. For example, a 400×300 rect
            // at scale 2 with the mouse at its centre gives (400, 300).
            var y =
                (localPos.y
                 + particleImageRect.rect.size.y / 2f)
                * scaleFactor;

            // 実ピクセル → RenderTexture ピクセルにスケール（1:1 を目指した割合で変換）
            int rtW = runtimeRT.width, rtH = runtimeRT.height;
            // Rescales screen pixels to texture pixels; the ratio is about 1 unless the texture
            // was clamped, e.g. 4000 pixels capped to 2048 gives 0.512.
            var rtX = x * (rtW / (particleImageRect.rect.size.x * scaleFactor));
            var rtY = y * (rtH / (particleImageRect.rect.size.y * scaleFactor));

            // RenderTexture上のPixel位置 → ワールド座標（Camera.ScreenToWorldPointを使う）
            var worldPos = particleCamera.ScreenToWorldPoint(
                new Vector3(rtX, rtY, particleCamera.nearClipPlane)
            );
            // A camera with a target texture uses that texture as its pixel rect, so texture
            // pixels work as screen coordinates here; the particle keeps its own z.
            particleSys.position = new Vector3(worldPos.x, worldPos.y, particleSys.position.z);
        }

        /// <summary>
        /// カメラを毎レンダー設定しすぎないよう、Canvas再描画のタイミングかサイズ変化時に自動で反映する
        /// </summary>
        private void OnCanvasWillRender()
        {
            // Cheap on most frames, because the callee returns early unless the size changed.
            UpdateParticleCameraAndRTIfNeeded();
        }

        /// <summary>
        /// カメラの設定とRenderTexture生成を行う（サイズ変化時に再生成）
        /// </summary>
        private void UpdateParticleCameraAndRTIfNeeded(bool force = false)
        {
            // Without the camera, the rect or the image there is nothing to size, so no texture is
            // created.
            if (!particleCamera || !particleImageRect || !particleImage) return;
            // canvas キャッシュ
            if (!canvas)
            {
                canvas = particleImageRect.GetComponentInParent<Canvas>();
                if (!canvas)
                {
                    Debug.LogWarning("[ParticleDrawer] Canvas not found in parents.");
                    return;
                }
            }

            var sizeRect = particleImageRect.rect.size;
            var scaleFactor = canvas.scaleFactor;
            // ピクセル単位で表した表示領域（実際の画面上のピクセル数）
            var pixelW = Mathf.Max(1, Mathf.RoundToInt(sizeRect.x * scaleFactor));
            var pixelH = Mathf.Max(1, Mathf.RoundToInt(sizeRect.y * scaleFactor));

            // Returns early unless forced or the pixel size or local size differs from the last
            // applied one; the new sizes are stored before anything is rebuilt.
            if (!force && pixelW == _lastPixelW && pixelH == _lastPixelH && sizeRect == _lastRectSize) return;
            _lastPixelW = pixelW;
            _lastPixelH = pixelH;
            _lastRectSize = sizeRect;

            // SystemInfo.maxTextureSize を使って上限をかける（万が一極端に大きい場合の保護）
            var gpuMax = SystemInfo.maxTextureSize;
            // Takes the smaller of the configured and hardware limits, so the texture stays within
            // both.
            var effectiveMax = Mathf.Min(maxRTSize, gpuMax);

            // RT サイズを適切にクランプ（少なくとも 1 ピクセル）
            var rtW = Mathf.Clamp(pixelW, 1, effectiveMax);
            var rtH = Mathf.Clamp(pixelH, 1, effectiveMax);

            // カメラの見える範囲を「画面ピクセル領域」に一致させる（RectのピクセルではなくScaleを掛けたピクセル）
            // 縦の幅に追従してカメラの正射投影サイズを合わせる
            particleCamera.orthographic = true;
            // The view height equals the rect's local height and the aspect equals its
            // width/height ratio, so the camera frames exactly the rect's proportions.
            particleCamera.orthographicSize = sizeRect.y / 2f; // 常にローカル座標系高さの半分
            particleCamera.aspect = sizeRect.x / sizeRect.y;

            // Centres the camera on the rect's world position while keeping the camera's own z.
            var pos = particleImageRect.position;
            // ワールド座標でRawImageの中心位置に合わせる
            particleCamera.transform.position = new Vector3(pos.x, pos.y, particleCamera.transform.position.z);

            // 再生成が必要か（サイズが異なるなら再生成）
            if (runtimeRT == null || runtimeRT.width != rtW || runtimeRT.height != rtH)
            {
                // 古い RT を破棄（再生成は毎回ではなくサイズ変化時のみ）
                if (runtimeRT != null)
                {
                    // Detaching from the camera and the image before Release keeps both from
                    // pointing at a texture that is about to be destroyed.
                    if (particleCamera.targetTexture == runtimeRT) particleCamera.targetTexture = null;
                    if (particleImage.texture == runtimeRT) particleImage.texture = null;
                    runtimeRT.Release();
                    Destroy(runtimeRT);
                    runtimeRT = null;
                }

                // 新しい RT を作成
                runtimeRT = new RenderTexture(rtW, rtH, 0, RenderTextureFormat.ARGB32)
                {
                    useMipMap = false,
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp,
                    anisoLevel = 0
                };
                // Allocates the GPU resource now instead of on first use.
                runtimeRT.Create();

                particleCamera.targetTexture = runtimeRT;
                particleImage.texture = runtimeRT;

                Debug.Log(
                    $"[ParticleDrawer] Recreated runtime RT: {rtW}x{rtH} (scaleFactor={scaleFactor}, localSize={sizeRect})");
            }
            else
            {
                // 再生成がいらない場合でも、カメラターゲットが正しく設定されているか確認
                if (particleCamera.targetTexture != runtimeRT) particleCamera.targetTexture = runtimeRT;
                // Even without a resize, both links are restored if something else replaced them.
                if (particleImage.texture != runtimeRT) particleImage.texture = runtimeRT;
            }
        }

        /// <summary>
        /// The extra null checks cover a camera or image that was already destroyed during
        /// teardown.
        /// </summary>
        private void OnDestroy()
        {
            if (runtimeRT != null)
            {
                // 解放してから破棄
                if (particleCamera != null && particleCamera.targetTexture == runtimeRT) particleCamera.targetTexture = null;
                if (particleImage != null && particleImage.texture == runtimeRT) particleImage.texture = null;
                runtimeRT.Release();
                Destroy(runtimeRT);
                runtimeRT = null;
            }
        }
    }
}
