/*
 * Builds one chord on each degree of a named scale and gives each chord a name. Generate turns the
 * key and octave into a base MIDI number, stacks every second scale degree from each degree and
 * wraps into higher octaves. It then passes each chord, with its degree's pitch class, to
 * StrongNameForcedRoot, which names it from the intervals above that forced root. Input note names
 * may use sharps or flats, and preferFlats picks the spelling of output names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ScaleGenerator
{
    private readonly string[] _toneNamesSharp;
    private readonly string[] _toneNamesFlat;
    private readonly Dictionary<string, int[]> _scales;
    
    /// <summary>
    /// Keys of the scale table, which are the names Generate accepts.
    /// </summary>
    public List<string> ScaleNames => _scales.Keys.ToList();
    
    public List<(int[] notes, string chordName)> Generate(
        string keyToneName,
        int keyOctaveNo,
        string scaleName,
        int chordSize = 3,
        bool preferFlats = true)
    {
        // An unknown scale name, or a chord size below 2, logs an error and returns an empty list
        // instead of throwing.
        if (!_scales.TryGetValue(scaleName, out var steps))
        {
            UnityEngine.Debug.LogError($"Unknown scale: {scaleName}");
            return new List<(int[] notes, string chordName)>();
        }

        if (chordSize < 2)
        {
            UnityEngine.Debug.LogError("chordSize must be >= 2");
            return new List<(int[] notes, string chordName)>();
        }

        // Example: key C in octave 4 gives base 60, so Major yields 60, 62, 64, 65, 67, 69, 71.
        int baseMidi = GetBaseMidi(keyToneName, keyOctaveNo, preferFlats);

        // 1周分の音をMIDIノート番号に変換
        int[] allNotes = steps.Select(semi => baseMidi + semi).ToArray();
        int len = allNotes.Length;

        var results = new List<(int[] notes, string chordName)>(len);

        for (int i = 0; i < len; i++)
        {
            var chord = new List<int>(chordSize);

            // 1度音を、3度音の間隔でピックアップ
            // ただし、ScaleSizeが7の場合は上側の音を決める際に一周してしまうので、オクターブを調整する
            for (int j = 0; j < chordSize; j++)
            {
                // Example in Major from 60 with chordSize 3 on degree 5: indexes 5, 7 and 9 map to
                // 5, 0 and 2 with octave shifts 0, 1 and 1, giving 69, 72 and 76, named Am.
                int doubleIndex = i + j * 2;              // ★ここが「2周」
                int idx = doubleIndex % len;          // 1周に戻す
                int octaveAdj = doubleIndex / len;    // 周回数ぶん上へ
                chord.Add(allNotes[idx] + 12 * octaveAdj);
            }

            chord.Sort();

            int[] chordArray = chord.ToArray();

            // The root is the degree's pitch class, not the lowest note, so the name is always
            // built on that degree.
            int rootPc = Mod12(allNotes[i]);
            string strongName = StrongNameForcedRoot(rootPc, chordArray, preferFlats);

            results.Add((chordArray, strongName));
        }

        return results;
    }
    
    /// <summary>
    /// Names a chord from intervals above rootPc: a base quality, then a seventh, then bracketed
    /// additions for missing or extra tones; for example B, D, F gives 0, 3, 6 and so Bdim, and G,
    /// B, D, F gives 0, 4, 7, 10 and so G7.
    /// </summary>
    private string StrongNameForcedRoot(int rootPc, int[] notes, bool preferFlats)
    {
        string[] names = preferFlats ? _toneNamesFlat : _toneNamesSharp;

        // 相対PC集合（重複除去）
        var relative = notes
            .Select(Mod12)
            .Distinct()
            .Select(pc => Mod12(pc - rootPc))
            .ToHashSet();

        string rootName = names[rootPc];

        // 3度/7度
        bool hasMinor3 = relative.Contains(3);
        bool hasMajor3 = relative.Contains(4);
        bool hasP5 = relative.Contains(7);
        bool hasTritone = relative.Contains(6);
        bool hasHighAug = relative.Contains(8);

        // 3度保続
        bool hasThirdDegree = hasMinor3 || hasMajor3;
        // sus2 and sus4 apply only when no third of either kind is present.
        bool sus2 = !hasMinor3 && !hasMajor3 && relative.Contains(2);
        bool sus4 = !hasMinor3 && !hasMajor3 && relative.Contains(5);

        bool hasMaj7 = relative.Contains(11);
        bool hasMin7 = relative.Contains(10);
        bool hasDim7 = relative.Contains(9);

        // ---- 品質名（キーなし）----
        string spell = "";
        // Checked in order, so the first matching quality wins; with no third and no sus tone the
        // quality stays empty.
        if (hasMajor3 && hasP5) spell = "";
        else if (hasMinor3 && hasP5) spell = "m";
        else if (hasMinor3 && hasTritone) spell = "dim";
        else if (hasMajor3 && hasHighAug) spell = "aug";
        else if (sus2 && hasP5) spell = "sus2";
        else if (sus4 && hasP5) spell = "sus4";
        else if (sus2) spell = "sus2";
        else if (sus4) spell = "sus4";
        else spell = "";

        // ---- 7th系 ----
        string seventh = "";

        // Minor and diminished qualities take their own seventh names first; otherwise a major
        // seventh beats a minor one, and an interval of 9 counts as a diminished seventh.
        if (spell == "m" && hasMin7) seventh = "m7";
        else if (spell == "m" && hasMaj7) seventh = "mMaj7";
        else if (spell == "dim" && hasDim7) seventh = "dim7";
        else if (spell == "dim" && hasMin7) seventh = "m7b5";
        else if (hasMaj7) seventh = "maj7";
        else if (hasMin7) seventh = "7";
        else if (hasDim7) seventh = "dim7";

        // ---- 合成 ----
        string middle;
        //不安定な音(sus)と属七を合わせる場合は緊張の解放先(メジャー)を含むように
        if ((spell == "sus2" || spell == "sus4") && seventh == "7")
        {
            middle = rootName + "7" + spell;
        }
        else if (seventh == "m7")
        {
            middle = rootName + "m7";
        }
        else if (seventh == "mMaj7")
        {
            middle = rootName + "mMaj7";
        }
        else if (seventh == "m7b5")
        {
            middle = rootName + "m7b5";
        }
        else if (seventh == "dim7")
        {
            middle = rootName + "dim7";
        }
        else
        {
            middle = rootName + spell + seventh;
        }

        // ---- アドオン ----
        var addList = new List<string>();

        // 3度なし
        if (!hasThirdDegree && !sus2 && !sus4)
        {
            addList.Add("no3");
        }
        // 5th変化
        if (!hasP5 && !hasTritone && !hasHighAug)
        {
            addList.Add("no5");
        }
        if (hasTritone && !hasP5 && !hasHighAug && spell != "dim")
        {
            addList.Add("b5");
        }
        if (hasHighAug && !hasP5 && !hasTritone && spell != "aug")
        {
            addList.Add("#5");
        }

        // テンションすでにネーミングにある音を付加する場合はテンションを記載しないようにする
        // 短9度
        if (relative.Contains(1))
        {
            addList.Add("b9");
        }
        // 長9度
        if (relative.Contains(2) && spell != "sus2")
        {
            addList.Add("9");
        }
        // 短3度９度
        if (relative.Contains(3) && spell != "m" && spell != "dim")
        {
            addList.Add("#9");
        }
        // 11th
        if (relative.Contains(5) && spell != "sus4")
        {
            addList.Add("11");
        }
        // 6th、add6とM7は同時に発生しないので一致判定
        if (relative.Contains(9) && !hasMaj7 && !hasMin7 && !hasDim7)
        {
            addList.Add("6");
        }
        else
        {
            // 増4度は五度音記載のm7b5、dim7では報告しない
            if (relative.Contains(6) && hasP5 | hasHighAug)
            {
                addList.Add("#11");
            }
            // 短13度は五度が増にかわっているaugでは報告しない
            if (relative.Contains(8) && hasP5 | hasTritone)
            {
                addList.Add("b13");
            }
            // 長13度
            if (relative.Contains(9) && hasMaj7 | hasMin7)
            {
                addList.Add("13");
            }
        }

        if (addList.Count > 0)
        {
            // Additions appear in the order they were added above, with repeats dropped,
            // comma-separated inside one bracket.
            middle += "(" + string.Join(",", addList.Distinct()) + ")";
        }

        return middle;
    }
    
    private int GetBaseMidi(string toneName, int octaveNo, bool preferFlats)
    {
        // The preferred spelling is tried first, then flats, then sharps; an unknown name logs an
        // error and falls back to C.
        int pc = Array.IndexOf(preferFlats ? _toneNamesFlat : _toneNamesSharp, toneName);
        if (pc < 0)
        {
            // もう片方表記も許す（例: Bb/A#）
            pc = Array.IndexOf(_toneNamesFlat, toneName);
            if (pc < 0)
            {
                pc = Array.IndexOf(_toneNamesSharp, toneName);
            }
        }

        if (pc < 0)
        {
            UnityEngine.Debug.LogError($"Unknown toneName: {toneName}");
            pc = 0;
        }

        // +1 はレジスタ表記の都合
        return (octaveNo + 1) * 12 + pc;
    }

    /// <summary>
    /// Keeps results in 0 to 11 for negative input: -1 gives 11, where a plain % would give -1.
    /// </summary>
    private int Mod12(int v) => ((v % 12) + 12) % 12;
    
    /// <summary>
    /// Scale steps are ascending semitone offsets from the key within one octave.
    /// </summary>
    public ScaleGenerator()
    {
        _toneNamesSharp = new[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        _toneNamesFlat = new[] { "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B" };
        _scales = new()
        {
            // 主要7（Diatonic）
            { "Major",           new[] { 0, 2, 4, 5, 7, 9, 11 } },
            { "NaturalMinor",     new[] { 0, 2, 3, 5, 7, 8, 10 } },

            // モード
            { "Ionian",          new[] { 0, 2, 4, 5, 7, 9, 11 } },
            { "Dorian",          new[] { 0, 2, 3, 5, 7, 9, 10 } },
            { "Phrygian",        new[] { 0, 1, 3, 5, 7, 8, 10 } },
            { "Lydian",          new[] { 0, 2, 4, 6, 7, 9, 11 } },
            { "Mixolydian",      new[] { 0, 2, 4, 5, 7, 9, 10 } },
            { "Aeolian",         new[] { 0, 2, 3, 5, 7, 8, 10 } },
            { "Locrian",         new[] { 0, 1, 3, 5, 6, 8, 10 } },

            // ペンタ/ブルース
            { "MajorPentatonic", new[] { 0, 2, 4, 7, 9 } },
            { "MinorPentatonic", new[] { 0, 3, 5, 7, 10 } },
            { "Blues",           new[] { 0, 3, 5, 6, 7, 10 } },

            // 6音
            { "WholeTone",       new[] { 0, 2, 4, 6, 8, 10 } },

            // 8音（Octatonic）
            { "OctatonicHW",     new[] { 0, 1, 3, 4, 6, 7, 9, 10 } },
            { "OctatonicWH",     new[] { 0, 2, 3, 5, 6, 8, 9, 11 } },

            // 和声的/旋律的短音階
            { "HarmonicMinor", new[] { 0, 2, 3, 5, 7, 8, 11} },
            { "MelodicMinor", new[] { 0, 2, 3, 5, 7, 9, 11 } },

            // 沖縄/琉球
            { "Okinawa",         new[] { 0, 4, 5, 7, 11 } },
            { "Ryukyu",          new[] { 0, 4, 5, 7, 11 } },
        };
    }
}
