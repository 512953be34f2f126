/*
 * Places chord buttons on a horizontal world plane at height fixedY, inside the area of the screen
 * covered by a UI panel. SpawnNow converts the panel to a screen rectangle, measures the prefab's
 * collider with a temporary copy, and shrinks the rectangle so the whole button fits. It then
 * tries random points up to maxAttemptsPerSpawn times, keeping the first one free of overlaps, and
 * gives the button the next id after the highest existing one. SpawnFixPosition skips all of this
 * and uses a given position and id.
 */
using System.Linq;
using UnityEngine;

namespace ChordSequencer
{
    /// <summary>
    /// シーケンスボタンのプレハブを生成し、位置を決めてインスタンス化するスクリプト
    /// </summary>
    public class ChordSpawner : MonoBehaviour
    {
        [Header("Prefab & Count")]
        [SerializeField] private GameObject sequenceButtonPrefab; 
        [SerializeField] private Items items;
        [SerializeField] private MidiStreamManager midiStreamManager;
        [SerializeField] private SoundFontManager soundFontManager;
        
        [Header("Boundary (UI Panel)")]
        // ▼▼ UnityEngine.UI.Image ではなく「RectTransform」 ▼▼
        [SerializeField] private RectTransform boundaryPanel;

        // ▼▼ 「Screen Space - Camera」の場合はUIカメラを設定する ▼▼
        // (Overlay ならカメラ参照は不要)
        [SerializeField] private Camera uiCamera;
        [SerializeField] private Camera worldCamera;

        [Header("World Plane")]
        [SerializeField] private float fixedY;

        [Header("Padding")]
        [SerializeField] private float extraPaddingPx;

        [Header("Y placement (screen)")]
        [SerializeField] private bool randomizeY = true;
        [SerializeField] private float verticalNormalized = 0.5f; // randomizeY=false 時の固定高さ
        [Header("Overlap")]
        [SerializeField] private bool avoidOverlap = true;
        [SerializeField] private LayerMask overlapMask = ~0; // シーケンス同士の衝突をはじける Layer を設定
        [SerializeField] private int maxAttemptsPerSpawn = 60; // 1体あたりの試行回数（空き地を見つけるまで）
        [SerializeField] private float overlapInflate = 1.05f;   // 判定ボリュームを少し大きめに（1.00〜1.10で調整）

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor.
        /// </summary>
        private void Reset()
        {
            worldCamera = Camera.main;
        }

        /// <summary>
        /// ボタンをインスタンス化して初期化する（空き地優先配置つき）
        /// </summary>
        public GameObject SpawnNow(int[] notes, string chordName,GameObject[] oldSequences)
        {
            if (sequenceButtonPrefab == null || boundaryPanel == null)
            {
                Debug.LogError("Prefab または boundaryPanel が未設定です。");
                return null;
            }
            // Falls back to the main camera; without any camera nothing is spawned.
            if (worldCamera == null) worldCamera = Camera.main;
            if (worldCamera == null) { Debug.LogError("worldCamera がありません。"); return null; }

            // --- Prefab 内に Collider があるか確認 ---
            if (sequenceButtonPrefab.GetComponentInChildren<Collider>() == null)
            {
                Debug.LogError("PrefabにColliderが必要です。");
                return null;
            }

            // 1) パネルの矩形を画面座標に変換
            Vector3[] corners = new Vector3[4];
            boundaryPanel.GetWorldCorners(corners);
            Vector2 p0 = RectTransformUtility.WorldToScreenPoint(uiCamera, corners[0]); // 左下
            Vector2 p2 = RectTransformUtility.WorldToScreenPoint(uiCamera, corners[2]); // 右上

            // Min and max make the rectangle correct whichever way the corners project.
            float minScreenX = Mathf.Min(p0.x, p2.x);
            float maxScreenX = Mathf.Max(p0.x, p2.x);
            float minScreenY = Mathf.Min(p0.y, p2.y);
            float maxScreenY = Mathf.Max(p0.y, p2.y);

            // 3) Prefab の画面上の半径を計算（プレハブ一時生成で Collider Bounds から）
            Plane plane = new Plane(Vector3.up, new Vector3(0f, fixedY, 0f));
            // The temporary copy is placed at the panel centre projected onto the plane.
            Vector2 centerTempScreen = new Vector2((minScreenX + maxScreenX) * 0.5f,
                                                    (minScreenY + maxScreenY) * 0.5f);
            Vector3 tempPos;
            if (!TryProjectScreenToPlane(centerTempScreen, plane, out tempPos))
            {
                Debug.LogError("Panel中心の投影に失敗しました。");
                return null;
            }

            // 仮インスタンス（最後に削除する）
            GameObject temp = Instantiate(sequenceButtonPrefab, tempPos, Quaternion.identity);
            // The temporary copy exists only so its collider's bounds can be read, and it is
            // deactivated once they are read (an inactive collider's bounds are empty).
            var col = temp.GetComponentInChildren<Collider>();
            Bounds b = col.bounds;
            temp.SetActive(false);

            Vector3 centerScreen = worldCamera.WorldToScreenPoint(b.center);
            Vector3 edgeX = worldCamera.WorldToScreenPoint(b.center + new Vector3(b.extents.x, 0f, 0f));
            Vector3 edgeZ = worldCamera.WorldToScreenPoint(b.center + new Vector3(0f, 0f, b.extents.z));

            // For example, a half extent that projects to 40 px plus 10 px of padding gives 50 px.
            float halfWidthPx = Mathf.Abs(edgeX.x - centerScreen.x) + extraPaddingPx;
            float halfHeightPx = Mathf.Abs(edgeZ.y - centerScreen.y) + extraPaddingPx;

            // 半サイズ（m）も保持（重なり判定用）
            Vector3 halfExtents = new Vector3(b.extents.x, 0.5f, b.extents.z) * overlapInflate;

            // DestroyImmediate removes the copy during this call rather than at the end of the
            // frame.
            DestroyImmediate(temp);


            // 4) 生成可能領域（パネル内に完全に収まる領域）
            float xMinScreen = minScreenX + halfWidthPx;
            float xMaxScreen = maxScreenX - halfWidthPx;
            float yMinScreen = minScreenY + halfHeightPx;
            float yMaxScreen = maxScreenY - halfHeightPx;

            // If the button cannot fit inside the panel, nothing is spawned.
            if (xMinScreen >= xMaxScreen || yMinScreen >= yMaxScreen)
            {
                Debug.LogError("Panelが小さすぎる/Prefabが大きすぎて、生成可能範囲がありません。");
                return null;
            }

            Vector3 bestFallbackWorld = default;
            bool foundFree = false;

            // --- 空き地を優先して探索 ---
            for (int attempt = 0; attempt < maxAttemptsPerSpawn; attempt++)
            {
                float sx = Random.Range(xMinScreen, xMaxScreen);
                float sy;
                if (randomizeY)
                {
                    sy = Random.Range(yMinScreen, yMaxScreen);
                }
                else
                {
                    // When randomizeY is off, every attempt uses the same height, so only x
                    // varies.
                    verticalNormalized = Mathf.Clamp01(verticalNormalized);
                    sy = Mathf.Lerp(yMinScreen, yMaxScreen, verticalNormalized);
                }

                Vector2 spawnScreen = new Vector2(sx, sy);

                // Points whose ray misses the plane are skipped, and they still use up an attempt.
                if (!TryProjectScreenToPlane(spawnScreen, plane, out Vector3 worldPos))
                    continue;

                // 必要ならYを再固定
                worldPos.y = fixedY;

                // 重なり判定（壁Layerは overlapMask に含めないのでそのまま避けます）
                if (!avoidOverlap || !Physics.CheckBox(
                        worldPos, halfExtents, Quaternion.identity, overlapMask, QueryTriggerInteraction.Ignore))
                {
                    bestFallbackWorld = worldPos;
                    foundFree = true;
                    break;
                }
            }

            // If every attempt fails, no button is made and null is returned.
            if (!foundFree)
            {
                Debug.LogWarning("[ChordSpawner] 空き位置が見つかりませんでした。Panelが狭いか、数が多すぎます。");
                return null;
            }

            //既存シーケンスから最大の id を探し、生成するシーケンスではそれに +1
            int id = 0;

            // 既存シーケンスの id の最大+1 を取得
            if (oldSequences != null && oldSequences.Length > 0)
            {
                var existingIds = new System.Collections.Generic.List<int>();

                foreach (var seqObj in oldSequences)
                {
                    // Null entries and objects without a SequenceButton are skipped.
                    if (seqObj == null) continue;
                    
                    if (seqObj.TryGetComponent<SequenceButton>(out var seqBtn))
                    {
                        existingIds.Add(seqBtn.id);
                    }
                }

                if (existingIds.Count > 0)
                {
                    id = existingIds.Max() + 1;   // 重複しない最大IDの次を採用
                }
            }


            //シーケンスの生成
            GameObject instance = Instantiate(sequenceButtonPrefab, bestFallbackWorld, Quaternion.identity);


            if (instance.TryGetComponent<SequenceButton>(out var button))
            {
                // References are set before SetChord is called.
                button.SetReferences(items, soundFontManager, midiStreamManager, boundaryPanel);
                button.SetChord(notes, chordName);
                button.id = id;// 生成するシーケンスに id を付与
            }

            instance.name = $"SeqBtn_{chordName}";
            Debug.Log($"Spawned: {chordName} at {bestFallbackWorld}");
            return instance;
        }

        /// <summary>
        /// 画面座標 → 3D平面上の座標に変換する（変換できないときは false）
        /// </summary>
        private bool TryProjectScreenToPlane(Vector2 screenPos, Plane plane, out Vector3 worldPoint)
        {
            Ray ray = worldCamera.ScreenPointToRay(screenPos);
            // Plane.Raycast returns false when the ray is parallel to the plane or the plane lies
            // behind the camera.
            if (plane.Raycast(ray, out float distance))
            {
                worldPoint = ray.GetPoint(distance);
                return true;
            }
            else
            {
                worldPoint = default;
                return false;
            }
        }

        /// <summary>
        /// ボタンをインスタンス化して初期化する
        /// </summary>
        public GameObject SpawnFixPosition(int[] notes, string chordName,Vector3 position,int id)
        {
            // Position and id are taken as given, with no bounds or overlap checks; OnDataLoaded
            // uses this when it restores saved buttons.
            GameObject instance=Instantiate(sequenceButtonPrefab, position, Quaternion.identity);

            if (instance.TryGetComponent<SequenceButton>(out var button))
            {
                button.SetReferences(items, soundFontManager, midiStreamManager, boundaryPanel);
                button.SetChord(notes, chordName);
                button.id=id;
            }
            instance.name = $"SeqBtn_{chordName}";
            Debug.Log($"Spawned: {chordName} at {position}");

            return instance;
        }        
    }
}
