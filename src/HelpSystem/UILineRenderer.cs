/*
 * Draws a polyline as a UI Graphic, rebuilding its mesh from a list of local points whenever the
 * vertices are marked dirty. Each segment gets a ring of segmentsPerCircle vertices around each of
 * its end points, and triangles join the two rings. Thickness and gradient colour follow the
 * fraction of total length travelled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HelpSystem {
    /// <summary>
    /// 線画を管理するクラス
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class UILineRenderer : Graphic {
        public List<Vector2> points;          // ローカル座標で保存
        public float startThickness = 2f;
        public float endThickness = 2f;
        public Gradient gradient;
        public int segmentsPerCircle = 10;

        protected override void OnPopulateMesh(VertexHelper vh) {
            vh.Clear();

            // Fewer than two points draws nothing, and so do points that all coincide.
            if (points == null || points.Count < 2) {
                return;
            }

            // 全体の長さを計算
            float totalDistance = 0f;
            for (int i = 0; i < points.Count - 1; i++) {
                totalDistance += Vector2.Distance(points[i], points[i + 1]);
            }

            // 0除算対策
            if (totalDistance == 0f) {
                return;
            }

            float accumDistance = 0f;

            for (int i = 0; i < points.Count - 1; i++) {
                Vector2 start = points[i];
                Vector2 end = points[i + 1];

                float dist = Vector2.Distance(start, end);
                // With points (0,0), (3,0), (3,4), totalDistance is 7 and the first segment spans
                // 0 to 3/7 ≈ 0.43. With startThickness 2 and endThickness 6, its ends are 2 and
                // about 3.71 thick.
                float segStart = accumDistance / totalDistance;
                float segEnd = (accumDistance + dist) / totalDistance;

                float thickA = Mathf.Lerp(startThickness, endThickness, segStart);
                float thickB = Mathf.Lerp(startThickness, endThickness, segEnd);

                AddCircleVertices(vh, start, thickA / 2f, gradient.Evaluate(segStart));
                AddCircleVertices(vh, end, thickB / 2f, gradient.Evaluate(segEnd));

                // Points at the two rings just added, start ring first. Rings are not shared
                // between segments, so each interior point gets two sets of vertices.
                int baseIndex = vh.currentVertCount - segmentsPerCircle * 2;
                for (int v = 0; v < segmentsPerCircle; v++) {
                    int nextIndex = (v + 1) % segmentsPerCircle;
                    int idxA = baseIndex + v;
                    int idxB = baseIndex + nextIndex;
                    int idxC = baseIndex + segmentsPerCircle + v;
                    int idxD = baseIndex + segmentsPerCircle + nextIndex;
                    // Each step joins vertex v and the next vertex around both rings as two
                    // triangles. With the default of 10, each segment adds 20 vertices and 20
                    // triangles.
                    vh.AddTriangle(idxA, idxC, idxB);
                    vh.AddTriangle(idxB, idxC, idxD);
                }

                accumDistance += dist;
            }
        }

        private void AddCircleVertices(VertexHelper vh, Vector2 center, float radius, Color color) {
            // With the default of 10, vertices sit every 36 degrees, starting at angle 0 on the
            // positive x axis.
            float angleStep = 360f / segmentsPerCircle;
            for (int i = 0; i < segmentsPerCircle; i++) {
                float angle = Mathf.Deg2Rad * i * angleStep;
                Vector2 offset = new(Mathf.Cos(angle), Mathf.Sin(angle));
                Vector2 pos = center + offset * radius;
                AddVertex(vh, pos, color);
            }
        }

        private void AddVertex(VertexHelper vh, Vector2 position, Color color) {
            UIVertex v = UIVertex.simpleVert;
            v.color = color;
            v.position = position;
            vh.AddVert(v);
        }

        // ====== 公開メソッド：点の列をセット ======
        public void SetPoints(List<Vector2> newPoints) {
            // Keeps the caller's list by reference, so later changes to it show up at the next
            // rebuild.
            points = newPoints;
            SetVerticesDirty();
        }

        // ====== 公開メソッド：画面座標を追加 ======
        public void AddPoint(Vector2 screenPoint) {
            // A null camera is what RectTransformUtility expects for a screen-space overlay
            // canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rectTransform, screenPoint, null, out Vector2 localPoint);

            if (points == null)
                points = new List<Vector2>();

            points.Add(localPoint);
            SetVerticesDirty();
        }
    }
}
