/*
 * Lays out the octave lines as pooled UI objects under boundaryPanel. Rebuild adds the transpose
 * to the pitch range, lists the notes of the key root's pitch class from the first one at or above
 * the lower bound up to the upper bound, and calls EnsureCount so the pool has at least that many
 * line and label pairs. Each used pair is placed at its note's normalized position along the pitch
 * axis, horizontal or vertical depending on the axis swap, and pairs left over are hidden rather
 * than destroyed. Nothing here calls Rebuild, so it has to be called again after any field
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

namespace MultiTheremin
{
    /// <summary>
    /// Displays a line for every octave of the key root note inside the
    /// instrument pitch range (after transpose), plus optionally a note-name
    /// label for each line.
    /// </summary>
    public class ThereminOctaveLines : MonoBehaviour
    {
        [Header("Target Panel")]
        public RectTransform boundaryPanel;

        [Header("Key & Transpose")]
        [Tooltip("Key root as pitch class. C=0, C#=1, ... B=11")]
        [Range(0, 11)]
        public int keyRootPc = 0; // C
        [Tooltip("Transpose semitones applied to the instrument pitch mapping.")]
        public int transposeSemitones = 0;

        [Header("Pitch Range (before transpose)")]
        public int minNote = 48; // C3
        public int maxNote = 84; // C6

        [Header("Line Style")]
        [Tooltip("Optional: assign a prefab with an Image component. If null, it will create one.")]
        public Image linePrefab;
        public float lineThickness = 1.5f;
        public Color lineColor = Color.white;
        [Range(0f, 1f)] public float lineAlpha = 0.25f;

        [Header("Label Style (TMP)")]
        [Tooltip("Optional: assign a TMP_Text prefab. If null, it will create one.")]
        public TMP_Text labelPrefab;
        public TMP_FontAsset labelFont;
        public bool showLabels = true;
        public float labelLeftPadding = 8f;
        public float labelBottomPadding = 8f;
        public float labelFontSize = 18f;
        public Color labelColor = Color.white;
        [Range(0f, 1f)] public float labelAlpha = 0.65f;

        [Header("Axis Swap")]
        [Tooltip("ON: ピッチ軸がX方向になる（縦線にして表示）")]
        public bool swapPitchAndExpressionAxes = false;

        /// <summary>
        /// Pool of line and label pairs; it only grows, and pairs are reused across Rebuild calls.
        /// </summary>
        private readonly List<LineItem> items = new List<LineItem>();

        public void Rebuild()
        {
            // Without a panel nothing is built or moved.
            if (boundaryPanel == null) return;

            int minN = minNote + transposeSemitones;
            int maxN = maxNote + transposeSemitones;

            var notes = new List<int>();
            // For example, minNote 48 with transpose 2 gives minN 50 and maxN 86; with key root C
            // the first note is 60, so lines are placed at 60, 72 and 84.
            int first = FirstNoteAtOrAbovePitchClass(minN, keyRootPc);
            for (int n = first; n <= maxN; n += 12)
                notes.Add(n);

            EnsureCount(notes.Count);

            // The untransposed span is used because the position below takes the transpose off
            // again; Max keeps it at least 1, so equal bounds never divide by zero.
            float denom = Mathf.Max(1, maxNote - minNote);

            for (int i = 0; i < items.Count; i++)
            {
                bool active = i < notes.Count;
                items[i].line.gameObject.SetActive(active);
                if (items[i].label) items[i].label.gameObject.SetActive(active && showLabels);

                if (!active) continue;

                int note = notes[i];

                // map normalized pitch position assuming instrument is semitone-mapped
                float x = (note - transposeSemitones - minNote) / denom;
                x = Mathf.Clamp01(x);

                var rt = items[i].line.rectTransform;
                // Passing false keeps local layout values, so the anchors set below decide the
                // placement in the panel.
                rt.SetParent(boundaryPanel, false);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = Vector2.zero;

                Color c = lineColor; c.a = lineAlpha;
                items[i].line.color = c;

                // Without the swap the line stretches across the full width at height x with
                // lineThickness as its height; with it, the line stretches over the full height at
                // x.
                if (!swapPitchAndExpressionAxes)
                {
                    rt.anchorMin = new Vector2(0f, x);
                    rt.anchorMax = new Vector2(1f, x);
                    rt.sizeDelta = new Vector2(0f, lineThickness);
                }
                else
                {
                    rt.anchorMin = new Vector2(x, 0f);
                    rt.anchorMax = new Vector2(x, 1f);
                    rt.sizeDelta = new Vector2(lineThickness, 0f);
                }

                if (showLabels && items[i].label != null)
                {
                    items[i].label.fontSize = labelFontSize;
                    // The font is replaced only when one is assigned; otherwise the label keeps
                    // its own.
                    if (labelFont != null) items[i].label.font = labelFont;  
                    items[i].label.text = NoteName(note);

                    Color lc = labelColor; lc.a = labelAlpha;
                    items[i].label.color = lc;

                    var lrt = items[i].label.rectTransform;
                    lrt.SetParent(boundaryPanel, false);

                    if (!swapPitchAndExpressionAxes)
                    {
                        lrt.anchorMin = new Vector2(0f, x);
                        lrt.anchorMax = new Vector2(0f, x);
                        lrt.pivot = new Vector2(0f, 0.5f);
                        lrt.anchoredPosition = new Vector2(labelLeftPadding, 0f);
                        // Labels get a fixed box, 260 by 40 when left-aligned against the panel
                        // edge and 120 by 40 when centred above the bottom edge.
                        lrt.sizeDelta = new Vector2(260f, 40f);
                        items[i].label.alignment = TextAlignmentOptions.Left;
                    }
                    else
                    {
                        lrt.anchorMin = new Vector2(x, 0f);
                        lrt.anchorMax = new Vector2(x, 0f);
                        lrt.pivot = new Vector2(0.5f, 0f);
                        lrt.anchoredPosition = new Vector2(0f, labelBottomPadding);
                        lrt.sizeDelta = new Vector2(120f, 40f);
                        items[i].label.alignment = TextAlignmentOptions.Center;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs are only added, never removed; a smaller count leaves the extra pairs for Rebuild
        /// to hide.
        /// </summary>
        private void EnsureCount(int count)
        {
            while (items.Count < count)
            {
                var it = new LineItem();

                // Line
                if (linePrefab != null)
                {
                    it.line = Instantiate(linePrefab, boundaryPanel);
                }
                else
                {
                    var go = new GameObject("KeyOctaveLine", typeof(RectTransform), typeof(Image));
                    go.transform.SetParent(boundaryPanel, false);
                    it.line = go.GetComponent<Image>();
                    // With raycasting off, the line does not catch pointer input meant for
                    // whatever lies under it.
                    it.line.raycastTarget = false;
                }

                // Label
                if (labelPrefab != null)
                {
                    it.label = Instantiate(labelPrefab, boundaryPanel);
                }
                else
                {
                    var go = new GameObject("KeyOctaveLabel", typeof(RectTransform));
                    go.transform.SetParent(boundaryPanel, false);
                    var tmp = go.AddComponent<TextMeshProUGUI>();
                    tmp.raycastTarget = false;
                    tmp.alignment = TextAlignmentOptions.Left;
                    // This text is a placeholder that Rebuild overwrites.
                    tmp.text = "C4";
                    it.label = tmp;
                }

                items.Add(it);
            }
        }

        /// <summary>
        /// Adds the upward distance to the wanted pitch class, 0 to 11 semitones: for note 50
        /// (class 2) and class 0 the difference is -2, wrapped to 10, giving 60.
        /// </summary>
        private static int FirstNoteAtOrAbovePitchClass(int note, int pitchClass)
        {
            int pcN = Mod(note, 12);
            int diff = pitchClass - pcN;
            if (diff < 0) diff += 12;
            return note + diff;
        }

        /// <summary>
        /// The result is always between 0 and m-1 for positive m, even for negative input: -1 gives
        /// 11.
        /// </summary>
        private static int Mod(int a, int m)
        {
            int r = a % m;
            return r < 0 ? r + m : r;
        }

        private static string NoteName(int midiNote)
        {
            // Octave numbering puts 60 at C4 and 48 at C3.
            int octave = (midiNote / 12) - 1;
            int pc = Mod(midiNote, 12);
            return $"{PcName(pc)}{octave}";
        }

        private static string PcName(int pc)
        {
            switch (pc)
            {
                case 0: return "C";
                case 1: return "C#";
                case 2: return "D";
                case 3: return "D#";
                case 4: return "E";
                case 5: return "F";
                case 6: return "F#";
                case 7: return "G";
                case 8: return "G#";
                case 9: return "A";
                case 10: return "A#";
                case 11: return "B";
                // Mod keeps the class between 0 and 11, so NoteName never reaches this case.
                default: return "?";
            }
        }

        /// <summary>
        /// Pairs one line with the label drawn beside it.
        /// </summary>
        private class LineItem
        {
            public Image line;
            public TMP_Text label;
        }
    }
}
