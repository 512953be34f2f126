/*
 * Builds one SequenceButton per chord and lays them out evenly in a horizontal row inside a UI
 * panel's on-screen rectangle. Each screen position is cast onto a horizontal plane at fixedY, so
 * the layout follows the panel on any resolution. A temporary instance placed at the panel centre
 * is used to measure the button in screen pixels, and the usable rectangle is shrunk by that size
 * before the row is placed. It can optionally nudge positions sideways to avoid existing
 * colliders. Every instance it creates gets its references, chord, index and name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChordSequencer
{
    /// <summary>
    /// スクリーンスペースOverlayキャンバス上のUIパネルで指定されたサイズの範囲内に
    /// 和音の数だけボタンを横一列に等間隔で生成するクラス
    /// 解像度が変わっても位置が破綻しないように割合で計算している
    /// </summary>
    public class SequenceSpawner : MonoBehaviour
    {
        // -----------------------
        // Inspector
        // -----------------------
        [Header("Prefab & Count")] [SerializeField]
        private GameObject sequenceButtonPrefab;

        [SerializeField] private Items items;
        [SerializeField] private MidiStreamManager midiStreamManager;
        [SerializeField] private SoundFontManager soundFontManager;

        [Header("Boundary (UI Panel)")] [SerializeField]
        private RectTransform boundaryPanel;

        [SerializeField] private Camera uiCamera;
        [SerializeField] private Camera worldCamera;

        [Header("World Plane")] [SerializeField]
        private float fixedY = 0f;

        [Header("Layout")] [SerializeField] private float verticalNormalized = 0.5f;
        [SerializeField] private bool sortByLowestNote = true;

        [Header("Padding")] [SerializeField] private float extraPaddingPx = 0f;

        [Header("Overlap (Optional)")] [SerializeField]
        private bool avoidOverlap;

        [SerializeField] private LayerMask overlapMask = ~0;
        [SerializeField] private int maxAttemptsPerSpawn = 10;
        [SerializeField] private float nudgeScreenPx = 6f;


        /// <summary>
        /// Reset runs when the component is added or reset in the editor, so the main camera
        /// becomes the default world camera.
        /// </summary>
        private void Reset()
        {
            worldCamera = Camera.main;
        }


        /// <summary>
        /// Returns null when any check fails, and otherwise a list of the buttons created. A failed
        /// projection is skipped, so the list can hold fewer buttons than there are chords.
        /// </summary>
        [ContextMenu("Spawn Now (Need chords from code)")]
        public List<GameObject> SpawnNow(List<(int[], string)> chords)
        {
            List<GameObject> sequenceButtons = new List<GameObject>();
            // The checks run before any instance is created, so a failed check leaves nothing in
            // the scene.
            if (sequenceButtonPrefab == null || boundaryPanel == null)
            {
                Debug.LogError("Prefab または boundaryPanel が未設定です。");
                return null;
            }

            if (worldCamera == null)
            {
                worldCamera = Camera.main;
            }

            if (worldCamera == null)
            {
                Debug.LogError("worldCamera がありません。");
                return null;
            }

            if (chords == null || chords.Count == 0)
            {
                Debug.LogWarning("chords が空です。");
                return null;
            }

            if (sequenceButtonPrefab.GetComponentInChildren<Collider>() == null)
            {
                Debug.LogError("PrefabにColliderが必要です（サイズ考慮のため）。");
                return null;
            }

            // 和音をソートする
            var sortedChords = sortByLowestNote
                ? chords.OrderBy(c => c.Item1.Min()).ToList()
                : chords.OrderBy(c => c.Item1[0]).ToList();

            // 左下、右上
            Vector3[] c = new Vector3[4];
            // c[0] is bottom-left and c[2] top-right; uiCamera is used only for this
            // panel-to-screen step, and worldCamera for everything on the plane.
            boundaryPanel.GetWorldCorners(c);

            Vector2 sMin = RectTransformUtility.WorldToScreenPoint(uiCamera, c[0]);
            Vector2 sMax = RectTransformUtility.WorldToScreenPoint(uiCamera, c[2]);

            float minX = Mathf.Min(sMin.x, sMax.x);
            float maxX = Mathf.Max(sMin.x, sMax.x);
            float minY = Mathf.Min(sMin.y, sMax.y);
            float maxY = Mathf.Max(sMin.y, sMax.y);

            // ここからがボタンをSpawnさせる処理

            // 生成に使う平面（y=fixedY）
            Plane spawnPlane = new Plane(Vector3.up, new Vector3(0f, fixedY, 0f));

            // ボタンサイズをスクリーンサイズで見積もる
            Vector2 centerScreen = new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f);

            Vector3 safeSpawnWorld;
            // The panel centre must hit the plane, because the measuring instance is placed there.
            if (!TryProjectScreenToPlane(centerScreen, spawnPlane, out safeSpawnWorld))
            {
                Debug.LogError("Panel中心の投影に失敗しました。カメラと平面の位置関係を確認してください。");
                return null;
            }

            // prefabをsafeSpawnWorld(パネルの中心)に生成して見積もる
            GameObject tmp = GameObject.Instantiate(sequenceButtonPrefab, safeSpawnWorld, Quaternion.identity);
            // The bounds are read while the temporary instance is active, before it is disabled
            // and destroyed.
            Bounds b = tmp.GetComponentInChildren<Collider>().bounds;
            tmp.SetActive(false);

            // 1ボタン分の「見た目っぽい」半サイズ（スクリーン）
            Vector3 sCenter = worldCamera.WorldToScreenPoint(b.center);
            Vector3 sRight = worldCamera.WorldToScreenPoint(b.center + new Vector3(b.extents.x, 0, 0));
            Vector3 sUp = worldCamera.WorldToScreenPoint(b.center + new Vector3(0, 0, b.extents.z));

            // As in SequenceButton.ClampWorldByPanel, the collider's X and Z extents are projected
            // to get pixel half-sizes, with extraPaddingPx added.
            float halfWidthPx = Mathf.Abs(sRight.x - sCenter.x) + extraPaddingPx;
            float halfHeightPx = Mathf.Abs(sUp.y - sCenter.y) + extraPaddingPx;

            // 用が済んだからtmpを消す
            GameObject.DestroyImmediate(tmp);

            // ScreenSpace-Overlay のパネル内で生成できるスクリーンSizeを見積もる
            float screenLeft = minX + halfWidthPx;
            // Shrinking by the half-sizes keeps every button fully inside the panel, not just its
            // centre.
            float screenRight = maxX - halfWidthPx;
            float screenBottom = minY + halfHeightPx;
            float screenTop = maxY - halfHeightPx;

            // If the shrunk range is empty, the method gives up instead of placing the buttons
            // outside the panel.
            if (screenLeft >= screenRight || screenBottom >= screenTop)
            {
                Debug.LogError("Panelが小さすぎる/Prefabが大きすぎて、生成可能範囲がありません。");
                return null;
            }

            // Clamping writes back to the serialized field; 0 puts the row at the bottom of the
            // range and 1 at the top.
            verticalNormalized = Mathf.Clamp01(verticalNormalized);
            float screenY = Mathf.Lerp(screenBottom, screenTop, verticalNormalized);

            int n = sortedChords.Count;
            int sequenceCount = 0;
            for (int i = 0; i < n; i++)
            {
                // 左→右へ等間隔
                float t = n == 1 ? 0.5f : (float)i / (n - 1);
                // With a range of 100 to 500 px and three chords, t is 0, 0.5 and 1, giving x at
                // 100, 300 and 500; a single chord goes to the centre.
                float screenX = Mathf.Lerp(screenLeft, screenRight, t);

                Vector2 target = new Vector2(screenX, screenY);

                // ids and names come from the loop index, so a skipped chord leaves a gap in the
                // ids.
                if (!TryProjectScreenToPlane(target, spawnPlane, out var pos))
                {
                    Debug.LogWarning($"投影失敗: i={i}");
                    continue;
                }

                // Yは固定したい場合は戻す
                pos.y = fixedY;

                // --- Overlap回避（任意） ---
                GameObject instObject;
                if (avoidOverlap)
                {
                    bool found = false;
                    // The check box uses the measured X and Z extents with a fixed half-height of
                    // 0.5.
                    Vector3 half = new Vector3(b.extents.x, 0.5f, b.extents.z);

                    for (int attempt = 0; attempt < maxAttemptsPerSpawn; attempt++)
                    {
                        bool overlapped = Physics.CheckBox(pos, half, Quaternion.identity, overlapMask,
                            QueryTriggerInteraction.Ignore);

                        if (!overlapped)
                        {
                            found = true;
                            break;
                        }

                        float dir = (attempt % 2 == 0) ? 1f : -1f;
                        // Nudges alternate sides and grow, measured from the original x: with 6 px
                        // the tries move +6, −6, +12, −12 and so on, each clamped to the allowed
                        // range.
                        float pushPx = nudgeScreenPx * ((attempt / 2) + 1) * dir;

                        Vector2 nudged = new Vector2(Mathf.Clamp(screenX + pushPx, screenLeft, screenRight), screenY);
                        if (TryProjectScreenToPlane(nudged, spawnPlane, out var nudgedPos))
                        {
                            pos = nudgedPos;
                            pos.y = fixedY;
                        }
                    }

                    // When no free spot is found, the button is still created at the last position
                    // tried.
                    if (!found)
                    {
                        Debug.LogWarning($"[{nameof(SequenceSpawner)}] Overlap回避失敗: i={i}");
                    }
                }

                // The sorted entry at the same index i supplies the chord, so each button's chord
                // matches its place from left to right.
                instObject = GameObject.Instantiate(sequenceButtonPrefab, pos, Quaternion.identity);
                if (instObject.TryGetComponent(out SequenceButton sequenceButton))
                {
                    sequenceButton.SetReferences(items, soundFontManager, midiStreamManager, boundaryPanel);
                    sequenceButton.SetChord(sortedChords[i].Item1, sortedChords[i].Item2);
                    sequenceButton.id = i;
                }

                instObject.name = "SeqBtn_" + sortedChords[i].Item2;

                sequenceCount++;

                sequenceButtons.Add(instObject);
            }

            // The log compares the number created with the number of chords, which shows how many
            // projections were skipped.
            Debug.Log($"Spawned: {sequenceCount}/{sortedChords.Count}");
            return sequenceButtons;
        }

        // ---- Screen -> World projection on plane ----
        private bool TryProjectScreenToPlane(Vector2 screenPos, Plane plane, out Vector3 worldPoint)
        {
            // Unlike SequenceButton's version, this leaves Y as the hit point gives it, so callers
            // set it to fixedY themselves.
            Ray ray = worldCamera.ScreenPointToRay(screenPos);
            if (plane.Raycast(ray, out float dist))
            {
                worldPoint = ray.GetPoint(dist);
                return true;
            }

            worldPoint = default;
            return false;
        }
    }
}
