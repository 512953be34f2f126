/*
 * Turns a root name, octave and chord-type name into MIDI note numbers, and offers helpers to
 * invert, transpose and name those notes. GetToneNos builds a close voicing from a table of
 * semitone offsets. GetToneNosWithVoiceLeading starts from that voicing, gives each note its
 * octave-shifted versions inside a MIDI range, tries every combination and keeps the one with the
 * lowest cost against the previous chord. Besides its fixed tables the class keeps no state, so
 * its methods can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChordGenerator
{
    /// <summary>
    /// An index into this array is the pitch class (C = 0 … B = 11), and both GetBaseMidi and
    /// GetToneName use it, so only these sharp spellings are recognised; a name such as "Db" is
    /// treated as unknown.
    /// </summary>
    public readonly string[] ToneNames = new string[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

    /// <summary>
    /// Each row lists semitone offsets above the root in ascending order; offsets above 12 put
    /// extensions in the next octave, so a 9th is 14 and a 13th is 21.
    /// </summary>
    private readonly Dictionary<string, int[]> _chordTypes = new Dictionary<string, int[]>()
    {
        { "Major", new int[] { 0, 4, 7 } },
        { "Minor", new int[] { 0, 3, 7 } },
        { "Diminished", new int[] { 0, 3, 6 } },
        { "Augmented", new int[] { 0, 4, 8 } },
        { "Sus2", new int[] { 0, 2, 7 } },
        { "Sus4", new int[] { 0, 5, 7 } },
        { "Add9", new int[] { 0, 4, 7, 14 } },
        { "mAdd9", new int[] { 0, 3, 7, 14 } },
        { "Add11", new int[] { 0, 4, 7, 17 } },
        { "Add13", new int[] { 0, 4, 7, 21 } },
        { "6", new int[] { 0, 4, 7, 9 } },
        { "m6", new int[] { 0, 3, 7, 9 } },
        { "7", new int[] { 0, 4, 7, 10 } },
        { "maj7", new int[] { 0, 4, 7, 11 } },
        { "m7", new int[] { 0, 3, 7, 10 } },
        { "mMaj7", new int[] { 0, 3, 7, 11 } },
        { "dim7", new int[] { 0, 3, 6, 9 } },
        { "m7b5", new int[] { 0, 3, 6, 10 } },
        { "9", new int[] { 0, 4, 7, 10, 14 } },
        { "maj9", new int[] { 0, 4, 7, 11, 14 } },
        { "m9", new int[] { 0, 3, 7, 10, 14 } },
        { "11", new int[] { 0, 4, 7, 10, 14, 17 } },
        { "maj11", new int[] { 0, 4, 7, 11, 14, 17 } },
        { "m11", new int[] { 0, 3, 7, 10, 14, 17 } },
        { "13", new int[] { 0, 4, 7, 10, 14, 17, 21 } },
        { "maj13", new int[] { 0, 4, 7, 11, 14, 17, 21 } },
        { "m13", new int[] { 0, 3, 7, 10, 14, 17, 21 } },
        { "7b5", new int[] { 0, 4, 6, 10 } },
        { "7#5", new int[] { 0, 4, 8, 10 } },
        { "7b9", new int[] { 0, 4, 7, 10, 13 } },
        { "7#9", new int[] { 0, 4, 7, 10, 15 } },
        { "7#11", new int[] { 0, 4, 7, 10, 18 } },
        { "7b13", new int[] { 0, 4, 7, 10, 20 } },
        { "7sus4", new int[] { 0, 5, 7, 10 } },
        { "9sus4", new int[] { 0, 5, 7, 10, 14 } },
        { "6/9", new int[] { 0, 4, 7, 9, 14 } },
        { "m6/9", new int[] { 0, 3, 7, 9, 14 } },
        { "5", new int[] { 0, 7 } }, //power chord
    };


    public List<string> ChordTypeNames => _chordTypes.Keys.ToList();

    /// <summary>
    ///     トーン名とオクターブ番号からコードのMIDIノート番号配列を取得
    /// </summary>
    public int[] GetToneNos(string toneName, int octaveNo, string chordType)
    {
        // For "E", octave 3, "m7": the base is (3 + 1) * 12 + 4 = 52, and offsets 0, 3, 7, 10 give
        // 52, 55, 59, 62.
        var baseMidi = GetBaseMidi(toneName, octaveNo);
        if (!_chordTypes.TryGetValue(chordType, out var intervals))
        {
            Debug.LogError("未知のコードタイプ: " + chordType);
            // An unknown type still yields a one-note array holding only the root, never null.
            return new int[] { baseMidi };
        }

        var chord = new int[intervals.Length];
        for (var i = 0; i < intervals.Length; i++) chord[i] = baseMidi + intervals[i];
        System.Array.Sort(chord);
        return chord;
    }

    /// <summary>
    ///     「次のコードの配置（オクターブ・ボイシング）」を、前のコードから自動生成する（ベース保持します）。
    ///     返値は MIDI note の配列。
    /// </summary>
    public int[] GetToneNosWithVoiceLeading(
        string toneName,
        int octaveNo,
        string chordType,
        int[] prevVoicing,
        bool keepBass = true,
        int searchOctaves = 1, // 最大±1オクターブまで探索（強力に効きます）
        int minMidi = 36, // ここは楽器域に合わせて調整
        int maxMidi = 96
    )
    {
        // 1) 目標となる「クローズドボイシング」(MIDI番号のリスト)
        var rootVoicing = GetToneNos(toneName, octaveNo, chordType);

        // prev が無いなら、単純に範囲内に収めてソートして返す
        if (prevVoicing == null || prevVoicing.Length == 0)
            return ClampAndSort(rootVoicing, minMidi, maxMidi);

        // 2) 候補生成：各音に対して ±12*k を載せた候補
        var candidatePerNote = BuildCandidatesPerNote(rootVoicing, searchOctaves, minMidi, maxMidi);

        // 3) 探索（音数8くらいまでなら直積でOK。増えるなら貪欲/ビーム探索に切替推奨）
        int[] best = null;
        var bestScore = float.PositiveInfinity;

        // prev はソートしておく（ボイスリーディング計算しやすい）
        var prevSorted = (int[])prevVoicing.Clone();
        // A sorted copy is scored, so the caller's array keeps its order; EvaluateVoiceLeading
        // pairs notes by sorted position and needs both sides ascending.
        System.Array.Sort(prevSorted);

        var current = new int[rootVoicing.Length];

        // Depth-first walk where idx is the chord note being given a candidate; idx == count means
        // every note has one. With searchOctaves 1 each note has up to three candidates, so a
        // 7-note chord tries up to 3^7 = 2187 combinations.
        void Search(int idx)
        {
            if (idx >= candidatePerNote.Count)
            {
                // current is overwritten by the enclosing loops, so a sorted copy is scored and
                // kept; sorting also lets an octave shift reorder the voices.
                var cand = (int[])current.Clone();
                System.Array.Sort(cand);

                var score = EvaluateVoiceLeading(prevSorted, cand, keepBass);
                if (score < bestScore)
                {
                    bestScore = score;
                    best = cand;
                }

                return;
            }

            foreach (var m in candidatePerNote[idx])
            {
                current[idx] = m;
                Search(idx + 1);
            }
        }

        // If any note has no candidate inside minMidi..maxMidi, its loop is empty, no combination
        // completes and best stays null, so the clamped close voicing is returned.
        Search(0);

        // 念のため fallback
        if (best == null) best = ClampAndSort(rootVoicing, minMidi, maxMidi);
        return best;
    }

    public int[] Invert(int[] chord, int inversionIndex)
    {
        if (chord == null || chord.Length == 0) return chord;

        var newChord = (int[])chord.Clone();
        System.Array.Sort(newChord);

        // 各転回で最低音に+12してトップに送る
        for (var i = 0; i < inversionIndex; i++)
        {
            // Example: 60, 64, 67 with inversionIndex 1 becomes 64, 67, 72, and index 2 gives 67,
            // 72, 76. A zero or negative index returns just the sorted copy.
            var bottom = newChord[0] + 12;

            // 配列を左に詰め、末尾に置く
            for (var j = 0; j < newChord.Length - 1; j++) newChord[j] = newChord[j + 1];
            newChord[newChord.Length - 1] = bottom;

            // 再ソート
            System.Array.Sort(newChord);
        }

        return newChord;
    }


    public (int[] chordNotes, string toneName) Transpose(int[] toneNos, int diff)
    {
        var newToneNos = new List<int>();
        foreach (var toneNo in toneNos) newToneNos.Add(toneNo + diff);

        // Every note moves by diff, and the name comes from the first note in the given order, so
        // at least one note is required.
        return (newToneNos.ToArray(), GetToneName(newToneNos[0]));
    }

    /// <summary>
    ///     トーン名から基準MIDIノート番号を計算（C4 = 60）
    /// </summary>
    private int GetBaseMidi(string toneName, int octaveNo)
    {
        var toneIndex = System.Array.IndexOf(ToneNames, toneName);
        if (toneIndex < 0)
        {
            Debug.LogError("未知のトーン名: " + toneName);
            toneIndex = 0; // 仮にCに設定
        }

        //Internal MIDIは、C0 = 12
        return (octaveNo + 1) * 12 + toneIndex;
    }

    public string GetToneName(int midiNote)
    {
        // C# % keeps the sign, so negative notes need the second step: -1 gives ((-1 % 12) + 12) %
        // 12 = 11, which is B.
        var index = ((midiNote % 12) + 12) % 12; // 0〜11に正規化
        return ToneNames[index];
    }

    public int GetOctaveNo(int midiNote)
    {
        return (midiNote / 12) - 1;
    }

    // ===== Voice leading internals =====

    private static int[] ClampAndSort(int[] notes, int minMidi, int maxMidi)
    {
        var clone = (int[])notes.Clone();
        // Clamping can merge notes: with maxMidi 96, notes 98 and 101 both become 96.
        for (var i = 0; i < clone.Length; i++) clone[i] = Mathf.Clamp(clone[i], minMidi, maxMidi);
        System.Array.Sort(clone);
        return clone;
    }

    /// <summary>
    ///     各音ごとに ±12*k のオクターブ違いを候補にする（範囲内のもののみ）
    /// </summary>
    private static List<List<int>> BuildCandidatesPerNote(
        int[] rootVoicing,
        int searchOctaves,
        int minMidi,
        int maxMidi
    )
    {
        var candidates = new List<List<int>>(rootVoicing.Length);

        for (var i = 0; i < rootVoicing.Length; i++)
        {
            var set = new HashSet<int>();
            var baseNote = rootVoicing[i];

            for (var oct = -searchOctaves; oct <= searchOctaves; oct++)
            {
                var m = baseNote + 12 * oct;
                // Shifts outside the range are dropped, so a note may get fewer than 2 *
                // searchOctaves + 1 candidates, or none.
                if (m < minMidi || m > maxMidi) continue;
                set.Add(m);
            }

            // 距離が近いものから試すと、探索が効きやすい
            var list = set.ToList();
            // Example: note 60 with searchOctaves 1 in 36..96 yields 48, 60, 72, sorted with 60
            // first; 48 and 72 are equally far and List.Sort is not stable, so their order is not
            // fixed.
            list.Sort((a, b) => Mathf.Abs(a - baseNote).CompareTo(Mathf.Abs(b - baseNote)));
            candidates.Add(list);
        }

        return candidates;
    }

    /// <summary>
    ///     ボイスリーディング向けのコスト最小化（移動量が小さいほど良い）
    ///     ・音数違いには罰点
    ///     ・keepBass=true なら最低音の移動に追加罰点（ベースが暴れないように）
    /// </summary>
    private static float EvaluateVoiceLeading(int[] prev, int[] next, bool keepBass)
    {
        // Worked cost: prev 60, 64, 67 and next 59, 62, 67 move 1, 2 and 0, so sum 3 and max 2;
        // keepBass adds 1 * 2, making 5, and the result is 5 + 2 * 0.25 = 5.5.
        var np = prev.Length;
        var nn = next.Length;
        var common = Mathf.Min(np, nn);

        if (common == 0) return 999999f;

        float sum = 0;
        float max = 0;

        // prev/next がソート済み前提なので「配列位置の対応」で移動を測る（簡易版）
        for (var i = 0; i < common; i++)
        {
            float d = Mathf.Abs(next[i] - prev[i]);
            sum += d;
            if (d > max) max = d;
        }

        // 音数が違うなら、増減に罰（追加/欠落を避ける）
        if (nn > np)
            for (var i = np; i < nn; i++)
                sum += 3f; // 追加音のペナルティ係数
        else if (np > nn) for (var i = nn; i < np; i++) sum += 3f; // 欠落音のペナルティ係数

        if (keepBass)
        {
            // ベース（最低音想定）重視
            float bassD = Mathf.Abs(next[0] - prev[0]);
            // The bass movement is already in sum from the loop, so with keepBass it counts three
            // times in all.
            sum += bassD * 2f;
            max = Mathf.Max(max, bassD);
        }

        // 合計移動 + 最大移動の微罰
        return sum + (max * 0.25f);
    }
}
