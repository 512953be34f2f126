using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Functions {
    /// <summary>
    /// 親の <see cref="Transform"/> から直下の子の <see cref="Transform"/> の配列を返します。
    /// </summary>
    /// <param name="parent">親の <see cref="Transform"/></param>
    /// <returns>
    /// 直下の子の <see cref="Transform"/> コレクション。
    /// <paramref name="parent"/> に子オブジェクトが存在しない場合、返却される配列は空 (長さ 0) の配列になります。
    /// </returns>
    public static Transform[] GetChildren(this Transform parent)
    {
        // Iterating a Transform yields only its direct children, in sibling order, so the array
        // sized by childCount is filled exactly.
        var array = new Transform[parent.childCount];
        var index = 0;
        foreach (Transform child in parent) array[index++] = child;
        return array;
    }

    /// <summary>
    /// 親の <see cref="Transform"/> から子の <see cref="Transform"/> を再帰で列挙します。
    /// </summary>
    /// <param name="parent">親の <see cref="Transform"/></param>
    /// <returns>
    /// 再帰で検出された子孫オブジェクトの <see cref="Transform"/> コレクション。
    /// <paramref name="parent"/> に子オブジェクトが存在しない場合、返却された列挙子 (<see cref="IEnumerable{T}"/>) は 0 個の要素を持ちます。
    /// </returns>
    public static IEnumerable<Transform> EnumChildrenRecursive(this Transform parent)
      => parent.GetComponentsInChildren<Transform>(true).Skip(1);

    /// <summary>
    /// 文字列内の特定の文字を削除します。
    /// </summary>
    /// <param name="s">文字列</param>
    /// <param name="remStrs">削除対象の文字列 (複数可)</param>
    /// <returns>特定の文字列を削除した文字列</returns>
    public static string RemoveChars(string s, string[] remStrs)
    {
        var sb = new StringBuilder(s);
        // Entries are removed one after another, each in a single pass, so text joined by an
        // earlier removal can match a later entry. An empty entry makes StringBuilder.Replace
        // throw.
        foreach (var remStr in remStrs) sb.Replace(remStr.ToString(), "");
        return sb.ToString();
    }

    /// <summary>
    /// リスト中の1つのターゲットが含まれているリストのインデックスを返す。
    /// </summary>
    /// <param name="list2d">リストを含んでいるリスト</param>
    /// <param name="target">検索するターゲット</param>
    /// <returns>リスト中の1つのターゲットが含まれているリストのインデックス</returns>
    public static int SearchIndexInList2D(List<List<GameObject>> list2d, GameObject target)
    {
        // Starting at -1 means a target found in no inner list gives -1, not the first list's 0.
        var index = -1;

        for (var i = 0; i < list2d.Count; i++)
        {
            if (list2d[i].Contains(target))
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// 最大値のインデックスのリストを返す。
    /// </summary>
    /// <param name="nums">配列</param>
    /// <returns>最大値のインデックスのリスト</returns>
    public static List<int> MaxFloatIndexs(params float[] nums)
    {
        var result = new List<int>();
        // An empty array throws here from Max.
        var max = nums.Max();
        var idx = Array.IndexOf(nums, max);

        // Collects every position holding the maximum, e.g. {1, 3, 3} gives [1, 2]; each search
        // resumes one past the previous hit.
        while (0 <= idx)
        {
            result.Add(idx);
            if (++idx >= nums.Length) break;
            idx = Array.IndexOf(nums, max, idx);
        }

        return result;
    }

    /// <summary>
    /// オブジェクトの Rect を取得します。
    /// </summary>
    /// <param name="go">オブジェクト</param>
    /// <returns>オブジェクトの Rect</returns>
    public static Rect GUIRectWithObject(GameObject go)
    {
        // Projects the eight corners of the renderer's world bounding box and keeps their min and
        // max, so the rect encloses the box as seen by Camera.main, in GUI coordinates.
        var center = go.GetComponent<Renderer>().bounds.center;
        var extents = go.GetComponent<Renderer>().bounds.extents;
        var corners = new Vector2[]
        {
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z)),
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z))
        };
        var min = corners[0];
        var max = corners[0];

        foreach (var v in corners)
        {
            min = Vector2.Min(min, v);
            max = Vector2.Max(max, v);
        }

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    /// <summary>
    /// ワールド座標からGUI座標へ変換する
    /// </summary>
    /// <param name="world">ワールド座標</param>
    /// <returns>GUI座標</returns>
    public static Vector2 WorldToGUIPoint(Vector3 world)
    {
        var result = Camera.main.WorldToScreenPoint(world);
        // Screen space has its origin at the bottom left and GUI space at the top left, so y is
        // flipped. The depth component is dropped.
        result.y = Screen.height - result.y;
        return result;
    }

    /// <summary>
    /// ウエイト引きでランダムなインデックスを返します。
    /// </summary>
    /// <param name="weightTable">ウエイトの配列</param>
    /// <returns>ランダムなインデックス。該当なしの場合は-1</returns>
    public static int GetWeightedRandomIndex(params int[] weightTable)
    {
        var total = weightTable.Sum();
        // Range with int arguments excludes the upper bound, so value lies in 1..total. Weights
        // {2, 5, 3} give index 0 for 1–2, 1 for 3–7 and 2 for 8–10. An empty or all-zero table
        // returns -1.
        var value = UnityEngine.Random.Range(1, total + 1);
        var result = -1;

        for (var i = 0; i < weightTable.Length; i++)
        {
            if (weightTable[i] >= value)
            {
                result = i;
                break;
            }
            value -= weightTable[i];
        }

        return result;
    }

    /// <summary>
    /// Imageのアルファ値を設定する
    /// </summary>
    /// <param name="image">Image</param>
    /// <param name="alpha">アルファ値</param>
    public static void SetImageOpacity(Image image, float alpha)
    {
        var c = image.color;
        image.color = new Color(c.r, c.g, c.b, alpha);
    }

    /// <summary>
    /// 音量からdBに変換する
    /// </summary>
    /// <param name="volume">0～1の間の音量</param>
    /// <returns>dBに変換した音量</returns>
    public static float ConvertVolume2dB(float volume)
        => Mathf.Clamp(20f * Mathf.Log10(Mathf.Clamp(volume, 0f, 1f)), -80f, 0f);

    /// <summary>
    /// dBから音量に変換する
    /// </summary>
    /// <param name="db">dB</param>
    /// <returns>音量に変換した値</returns>
    public static float ConvertDB2Volume(float db) => Mathf.Clamp(Mathf.Pow(10f, Mathf.Clamp(db, -80f, 0f) / 20f), 0f, 1f);

    /// <summary>
    /// リストの要素数(count)が奇数の場合は中央に要素、偶数はcountをskipした中央2要素の平均値を返す（ソートして返す）
    /// </summary>
    /// <param name="a">計算したいデータのリスト</param>
    /// <returns>リストの要素数(count)が奇数の場合は中央に要素、偶数はcountをskipした中央2要素の平均値</returns>
    public static double FindMedian(List<int> a)
    {
        // An odd count takes the middle of the sorted values, e.g. {3, 1, 2} gives 2. An even
        // count averages the two middle ones, e.g. {4, 1, 3, 2} gives 2.5. The input list is not
        // reordered, and an empty list throws from Average.
        if (a.Count % 2 != 0) return a.OrderBy(x => x).ElementAt(a.Count() / 2);
        return a.OrderBy(x => x).Skip(a.Count() / 2 - 1).Take(2).Average();
    }

    /// <summary>
    /// 複数の点の重心を求める関数
    /// </summary>
    /// <param name="points">点の座標のリスト</param>
    /// <returns>Vector3</returns>
    public static Vector3 CalculateCentroid(List<Vector3> points)
    {
        var centroid = Vector3.zero;
        foreach (var point in points) centroid += point;
        // An empty list divides by zero and yields NaN components.
        return centroid / points.Count;
    }

    /// <summary>
    /// 点が球体内に含まれているか判定をする。
    /// 球体の表面の上なら、含まれる（Trueが返る）。
    /// </summary>
    /// <param name="p">点の座標</param>
    /// <param name="r">球体の半径</param>
    /// <param name="c">球体の中心位置の座標</param>
    /// <returns>含まれていたら True、含まれていなかったら False</returns>
    public static bool InSphere(Vector3 p, float r, Vector3 c)
    {
        // The squared distance is compared with the squared radius, so no square root is taken. A
        // point exactly on the surface counts as inside.
        var dxyz = 0f;
        for (var i = 0; i < 3; i++)
        {
            dxyz += Mathf.Pow(p[i] - c[i], 2);
        }

        return dxyz <= Mathf.Pow(r, 2);
    }

    /// <summary>
    /// 点が円内に含まれているか判定をする
    /// 円の境界上なら、含まれる（Trueが返る）。
    /// </summary>
    /// <param name="p">点の座標</param>
    /// <param name="r">円の半径</param>
    /// <param name="c">円の中心位置の座標</param>
    /// <returns>含まれていたら True, 含まれていなかったら False</returns>
    public static bool InCircle(Vector2 p, float r, Vector2 c)
    {
        // Same test as InSphere, on the first two components only.
        var dxyz = 0f;
        for (var i = 0; i < 2; i++)
        {
            dxyz += Mathf.Pow(p[i] - c[i], 2);
        }

        return dxyz <= Mathf.Pow(r, 2);
    }

    /// <summary>
    /// Fisher–Yates shuffle, done in place.
    /// </summary>
    public static void ShuffleArray(string[] array)
    {
        for (var i = array.Length - 1; i > 0; i--)
        {
            // The upper bound is exclusive, so j can equal i and an element may stay put; this
            // keeps every ordering equally likely.
            var j = UnityEngine.Random.Range(0, i + 1);
            var temp = array[i];
            array[i] = array[j];
            array[j] = temp;
        }
    }
}
