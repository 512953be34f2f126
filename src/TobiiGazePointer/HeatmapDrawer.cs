/*
 * Paints a fading, mouse-driven heat map into a texture shown on a RawImage. Start allocates a
 * float grid and a matching RGBA32 texture, then restores the heat mode from the settings file
 * through ES3. Each Update fades the grid, recolors the texture from the gradient, and, while heat
 * mode is on, converts the mouse position into a grid cell and adds a radial brush there. Once
 * every cell reaches zero, ClearTexture hides the image and clears _hasDrawnHeat, so fading and
 * recoloring are skipped until DrawHeat runs again. On each scene load the canvas camera is
 * refreshed, because non-overlay canvases need one for the mouse conversion.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TobiiGazePointer
{
    public class HeatmapDrawer : MonoBehaviour
    {
        [Header("Asset")]
        [SerializeField]
        private RawImage heatmapImage;

        [SerializeField]
        private Toggle heatmapToggle;

        [Header("Parameter")]
        public int textureWidth = 256;

        public int textureHeight = 256;

        /// <summary>
        /// Radius in grid cells: DrawHeat truncates it to an int for the bounding square but
        /// compares distances against the float value.
        /// </summary>
        public float brushSize = 5f;

        /// <summary>
        /// Heat added per frame at the brush centre; it falls linearly to zero at the brush radius.
        /// </summary>
        public float intensityIncrement = 0.1f;

        /// <summary>
        /// Loss per second, because FadeHeatmap multiplies it by Time.deltaTime; at 0.01 a cell at
        /// full heat 1.0 takes 100 seconds to empty.
        /// </summary>
        public float fadeSpeed = 0.01f;

        /// <summary>
        /// Maps intensity 0..1 to a color; UpdateTexture then replaces its alpha with the
        /// intensity.
        /// </summary>
        public Gradient gradient;

        private Texture2D _heatmapTexture;

        /// <summary>
        /// Indexed [x, y] with y = 0 at the bottom, which matches the bottom-left origin that
        /// Texture2D.SetPixel uses.
        /// </summary>
        private float[,] _heatmapData;

        private bool _isHeatmap;

        /// <summary>
        /// FadeHeatmap sets this and ClearTexture clears it within the same call, so it only stays
        /// true during that call.
        /// </summary>
        private bool _stopFlag;

        /// <summary>
        /// Gates both FadeHeatmap and UpdateTexture, so the full-grid loops run only after some
        /// heat has been drawn.
        /// </summary>
        private bool _hasDrawnHeat;

        /// <summary>
        /// Null for Screen Space Overlay canvases, which is what ScreenPointToLocalPointInRectangle
        /// expects for them.
        /// </summary>
        private Camera _uiCamera;

        private void Awake()
        {
            // OnDestroy removes the handler again.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Unity's overloaded bool check skips the work when this component or the image's
            // canvas no longer exists.
            if (this && heatmapImage.canvas)
            {
                var canvas = heatmapImage.canvas;
                // Non-overlay canvases get the new scene's main camera, and _uiCamera is
                // recomputed to match it.
                if (canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                    canvas.worldCamera = Camera.main;

                _uiCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
        }

        private void Start()
        {
            // 初期化
            _heatmapTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
            _heatmapData = new float[textureWidth, textureHeight];
            heatmapImage.texture = _heatmapTexture;
            ClearTexture();

            // ペンの種類を復元
            try
            {
                // ES3 throws when the key or the file is missing, so any exception falls back to
                // heat mode off.
                _isHeatmap = ES3.Load<bool>("isHeatmap", "Settings.es3");
            }
            catch
            {
                _isHeatmap = false;
            }

            heatmapToggle.isOn = _isHeatmap;

            // Canvasのカメラを取得
            var canvas = heatmapImage.canvas;
            _uiCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        }

        /// <summary>
        /// ヒートマップの切り替え
        /// </summary>
        /// <param name="isHeatmap">トグルの新しい値</param>
        public void OnIsHeatmapValueChanged(bool isHeatmap)
        {
            _isHeatmap = isHeatmap;
            // The image is shown even before any heat is drawn; ClearTexture hides it again once
            // all heat has faded.
            heatmapImage.gameObject.SetActive(true);

            // 引数をセーブ
            try
            {
                ES3.Save("isHeatmap", isHeatmap, "Settings.es3");
            }
            catch (IOException e)
            {
                Debug.LogWarning(e.Message);
            }
        }

        private void Update()
        {
            if (_stopFlag) return;
            FadeHeatmap(); // 徐々に消す
            UpdateTexture();

            // Fading and recoloring above still run with heat mode off, so existing heat keeps
            // decaying after the toggle is turned off.
            if (!_isHeatmap || Mouse.current == null)
                return;

            // マウスのスクリーン座標を取得
            var mousePosition = Mouse.current.position.ReadValue();

            // スクリーン座標をRawImage内のローカル座標に変換
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(heatmapImage.rectTransform, mousePosition,
                    _uiCamera, out Vector2 localPoint))
            {
                // ピボットを考慮して、データ配列に対応するインデックスに変換
                var pivotX = heatmapImage.rectTransform.pivot.x;
                var pivotY = heatmapImage.rectTransform.pivot.y;

                // 左下を(0, 0)に調整
                var adjustedX = localPoint.x + heatmapImage.rectTransform.rect.width * pivotX;
                // localPoint is measured from the pivot, so adding size × pivot moves the origin
                // to the bottom-left corner; for example, a width of 512 with pivot 0.5 turns
                // local x −256 into 0 and +255 into 511.
                var adjustedY = localPoint.y + heatmapImage.rectTransform.rect.height * pivotY;

                // Scales rect units to grid cells: 511 / 512 × 256 floors to cell 255.
                var x = Mathf.FloorToInt(
                    adjustedX / heatmapImage.rectTransform.rect.width * textureWidth);
                var y = Mathf.FloorToInt(
                    adjustedY / heatmapImage.rectTransform.rect.height * textureHeight);

                // インデックスが範囲内であればヒートを描画
                if (x >= 0 && x < textureWidth && y >= 0 && y < textureHeight)
                    DrawHeat(x, y, brushSize);
            }
        }

        /// <summary>
        /// ヒートを描画
        /// </summary>
        private void DrawHeat(int centerX, int centerY, float size)
        {
            _hasDrawnHeat = true; // ヒートを描く
            heatmapImage.gameObject.SetActive(true);

            // The brush's bounding square is clamped to the grid, so a brush at an edge only
            // touches the cells that exist.
            var left = Mathf.Clamp(centerX - (int)size, 0, textureWidth - 1);
            var right = Mathf.Clamp(centerX + (int)size, 0, textureWidth - 1);
            var down = Mathf.Clamp(centerY - (int)size, 0, textureHeight - 1);
            var top = Mathf.Clamp(centerY + (int)size, 0, textureHeight - 1);

            for (var x = left; x <= right; x++)
            {
                for (var y = down; y <= top; y++)
                {
                    var dist = Vector2.Distance(new Vector2(centerX, centerY), new Vector2(x, y));
                    // The strict comparison gives cells exactly at the radius nothing and keeps
                    // the brush round inside the square.
                    if (dist < size)
                    {
                        // Heat falls linearly with distance: with size 5 and increment 0.1, a cell
                        // 2.5 away gains 0.5 × 0.1 = 0.05.
                        var intensity =
                            Mathf.Lerp(1f, 0f, dist / size) *
                            intensityIncrement;
                        // Clamp01 caps each cell at 1, however long the mouse stays over it.
                        _heatmapData[x, y] = Mathf.Clamp01(_heatmapData[x, y] + intensity);
                    }
                }
            }
        }

        /// <summary>
        /// ヒートマップの更新（消去して描かせる）
        /// </summary>
        private void FadeHeatmap()
        {
            if (!_hasDrawnHeat) return;

            // Stays true only if every cell reaches exactly zero after this frame's decrement.
            var completelyFaded = true;
            for (var x = 0; x < textureWidth; x++)
            {
                for (var y = 0; y < textureHeight; y++)
                {
                    // 徐々に減少
                    _heatmapData[x, y] =
                        Mathf.Clamp01(_heatmapData[x, y] - fadeSpeed * Time.deltaTime);

                    // 完全に消えたかどうかのチェック
                    if (_heatmapData[x, y] > 0f)
                        completelyFaded = false;
                }
            }

            // ヒートマップが完全に消えた場合
            if (completelyFaded)
            {
                if (!_stopFlag)
                {
                    _stopFlag = true;
                    Debug.Log("Heatmap completely faded out!");
                    // Resets the grid, hides the image and clears _hasDrawnHeat, which pauses
                    // fading and recoloring.
                    ClearTexture();
                }
            }
        }


        /// <summary>
        /// ヒートを色に変換して画像に貼り付ける処理
        /// </summary>
        private void UpdateTexture()
        {
            if (!_hasDrawnHeat) return; // ヒートを描く前は発動しないでおく
            for (var x = 0; x < textureWidth; x++)
            {
                for (var y = 0; y < textureHeight; y++)
                {
                    // ヒートの強度を取得
                    var intensity = _heatmapData[x, y];

                    // 色を取得
                    var color = gradient.Evaluate(intensity);
                    // Alpha equals intensity, so cells with no heat are fully transparent whatever
                    // the gradient's colors are.
                    color.a = intensity;

                    // テクスチャに色を適用
                    _heatmapTexture.SetPixel(x, y, color);
                }
            }

            // テクスチャを更新
            _heatmapTexture.Apply();
        }

        /// <summary>
        /// ヒートを消す
        /// </summary>
        public void ClearTexture()
        {
            // ヒートマップのデータを初期化
            for (var x = 0; x < textureWidth; x++)
            {
                for (var y = 0; y < textureHeight; y++)
                {
                    _heatmapData[x, y] = 0f; // データをリセット
                    _heatmapTexture.SetPixel(x, y, new Color(0f, 0f, 0f, 0f));
                }
            }

            _heatmapTexture.Apply();
            // DrawHeat and OnIsHeatmapValueChanged activate the image again.
            heatmapImage.gameObject.SetActive(false);
            // Both flags go back to their idle state, so only a new DrawHeat restarts fading and
            // texture updates.
            _hasDrawnHeat = false;
            _stopFlag = false;
        }
    }
}
