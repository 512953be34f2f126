/*
 * Keeps four BoxCollider walls around the region that a UI panel covers on screen, projected onto
 * the horizontal plane y = fixedY. Every frame, including in edit mode, the panel corners go to
 * screen space, then through the world camera onto that plane. Their axis-aligned XZ bounds are
 * inset by margin, and a wall is placed just outside each side. The frame is skipped if any
 * reference is missing or any corner ray misses the plane.
 */
using UnityEngine;

namespace ChordSequencer
{
    // PanelのUI矩形の四隅を、固定Y平面レイキャストで3D化して
    // 左右上下の壁Colliderを更新する。
    // 前提: カメラは固定。回転なし。
    [ExecuteAlways]
    public class PanelWorldBoundaryWalls : MonoBehaviour
    {
        [Header("Panel boundary source")]
        [SerializeField] private RectTransform boundaryPanel;
        [SerializeField] private Camera uiCamera;       // Overlayならnull
        [SerializeField] private Camera worldCamera;    // 固定レイキャスト用

        [Header("World plane")]
        [SerializeField] private float fixedY = 0f;     // 壁を置くY
        [SerializeField] private float margin = 0f;     // 内側余白（微調整用）

        [Header("Wall settings")]
        [SerializeField] private float wallHeight = 2f;
        [SerializeField] private float wallThickness = 0.2f;

        [Header("Wall colliders (assign)")]
        [SerializeField] private BoxCollider leftWall;
        [SerializeField] private BoxCollider rightWall;
        [SerializeField] private BoxCollider topWall;
        [SerializeField] private BoxCollider bottomWall;

        private void Update()
        {
            if (!boundaryPanel || !worldCamera || !leftWall || !rightWall || !topWall || !bottomWall)
                return;

            Vector3[] corners = new Vector3[4];
            boundaryPanel.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order.
            Vector2 bl = RectTransformUtility.WorldToScreenPoint(uiCamera, corners[0]);
            Vector2 tl = RectTransformUtility.WorldToScreenPoint(uiCamera, corners[1]);
            Vector2 tr = RectTransformUtility.WorldToScreenPoint(uiCamera, corners[2]);
            Vector2 br = RectTransformUtility.WorldToScreenPoint(uiCamera, corners[3]);


            var plane = new Plane(Vector3.up, new Vector3(0f, fixedY, 0f));

            if (!TryGetWorld(bl, plane, out var wbl) ||
                !TryGetWorld(tl, plane, out var wtl) ||
                !TryGetWorld(tr, plane, out var wtr) ||
                !TryGetWorld(br, plane, out var wbr))
                return;

            // Under perspective the projected corners can form a trapezoid; the min/max bounds
            // enclose it.
            float minX = Mathf.Min(wbl.x, wtl.x, wtr.x, wbr.x);
            float maxX = Mathf.Max(wbl.x, wtl.x, wtr.x, wbr.x);
            float minZ = Mathf.Min(wbl.z, wtl.z, wtr.z, wbr.z);
            float maxZ = Mathf.Max(wbl.z, wtl.z, wtr.z, wbr.z);

            // 内側余白
            minX += margin;
            maxX -= margin;
            minZ += margin;
            maxZ -= margin;

            // The 0.01 floor keeps the wall lengths positive when the margin exceeds half the
            // extent.
            float w = Mathf.Max(0.01f, maxX - minX);
            float d = Mathf.Max(0.01f, maxZ - minZ);

            // Raises the wall centre so each wall's base sits on the plane.
            float y = fixedY + wallHeight * 0.5f;

            // 左
            SetupWall(
                leftWall,
                new Vector3(minX - wallThickness * 0.5f, y, (minZ + maxZ) * 0.5f),
                new Vector3(wallThickness, wallHeight, d + wallThickness * 2f)
            );

            // 右
            SetupWall(
                rightWall,
                new Vector3(maxX + wallThickness * 0.5f, y, (minZ + maxZ) * 0.5f),
                new Vector3(wallThickness, wallHeight, d + wallThickness * 2f)
            );

            // 上 (Z+)
            SetupWall(
                topWall,
                new Vector3((minX + maxX) * 0.5f, y, maxZ + wallThickness * 0.5f),
                new Vector3(w + wallThickness * 2f, wallHeight, wallThickness)
            );

            // 下 (Z-)
            SetupWall(
                bottomWall,
                new Vector3((minX + maxX) * 0.5f, y, minZ - wallThickness * 0.5f),
                new Vector3(w + wallThickness * 2f, wallHeight, wallThickness)
            );
        }

        /// <summary>
        /// Plane.Raycast returns false when the ray is parallel to the plane or meets it behind the
        /// camera. The y is reset to absorb float error.
        /// </summary>
        private bool TryGetWorld(Vector2 sp, Plane plane, out Vector3 wp)
        {
            Ray ray = worldCamera.ScreenPointToRay(sp);
            if (plane.Raycast(ray, out float enter))
            {
                wp = ray.GetPoint(enter);
                wp.y = fixedY;
                return true;
            }
            wp = default;
            return false;
        }

        /// <summary>
        /// Rotation is reset and scale is forced to 1, so size is in world units around the given
        /// world centre. Every wall is made a solid collider.
        /// </summary>
        private static void SetupWall(BoxCollider col, Vector3 center, Vector3 size)
        {
            var t = col.transform;
            t.SetPositionAndRotation(center, Quaternion.identity);
            t.localScale = Vector3.one;  // BoxColliderのsizeはlocalScaleに掛かるため1に
            col.center = Vector3.zero;
            col.size = size;
            col.isTrigger = false;
        }
    }
}
