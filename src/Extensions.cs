using System;

/// <summary>
/// Small extension methods used beside <see cref="Functions"/>.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// 配列内で値が最初に現れる位置を返します。見つからない場合は -1 を返します。
    /// </summary>
    /// <param name="array">検索する配列</param>
    /// <param name="value">探す値</param>
    public static int FindIndex<T>(this T[] array, T value)
    {
        // Compares with Equals, so "C#" in the note names matches only "C#", not "C".
        return Array.IndexOf(array, value);
    }

    /// <summary>
    /// 値が min 以上 max 以下かどうかを返します（両端を含む）。
    /// </summary>
    /// <param name="value">調べる値</param>
    /// <param name="min">下限（含む）</param>
    /// <param name="max">上限（含む）</param>
    public static bool IsBetween(this int value, int min, int max)
    {
        // Both ends count, so 48 and 72 are inside the keyboard's 48..72 melody range.
        return min <= value && value <= max;
    }
}
