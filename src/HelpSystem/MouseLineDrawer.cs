/*
 * Keeps a trail of recent mouse positions in the canvas's local coordinates and hands it to a
 * UILineRenderer each frame. One position is sampled per frame, and positions older than
 * trailDuration seconds are dropped from the front.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HelpSystem {
    /// <summary>
    /// マウスカーソルの描画線を管理するクラス
    /// </summary>
    public class MouseLineDrawer : MonoBehaviour {
        public float trailDuration = 2f;

        // 描く点のList
        private readonly List<Vector2> _points = new();
        private readonly List<float> _pointTimes = new();

        public UILineRenderer lineRenderer;
        public Canvas canvas;       // 変化する可能性が有るため、自前で参照する

        void Start() {
            lineRenderer.SetPoints(_points);
        }

        void Update() {
            Vector2 screenPoint = Mouse.current.position.ReadValue();

            // 画面座標→Canvasのローカル座標に変換
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvas.GetComponent<RectTransform>(),
                screenPoint,
                canvas.worldCamera,
                out Vector2 localPoint
            );

            // 現在の時間と座標をセットで記録
            _points.Add(localPoint);
            // Unscaled time, so points still age out while timeScale is 0 (the help page is open).
            _pointTimes.Add(Time.unscaledTime);

            // 古い点を削除
            float t = Time.unscaledTime;
            // Times are appended in order, so the oldest sits at index 0. With trailDuration 2 at
            // time 10.5, a point from 8.4 (age 2.1) is removed, and the loop stops at the first
            // younger one.
            while (_pointTimes.Count > 0 && t - _pointTimes[0] > trailDuration) {
                _points.RemoveAt(0);
                _pointTimes.RemoveAt(0);
            }
            // Called every frame even though the renderer holds the same list, because SetPoints
            // is what marks the mesh dirty for rebuilding.
            lineRenderer.SetPoints(_points);
        }
    }
}
