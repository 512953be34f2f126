/*
 * Resizes a RawImage so its texture fits inside a given area while keeping the texture's aspect
 * ratio, then returns the resulting rect size.
 */
using UnityEngine;
using UnityEngine.UI;

public static class FixAspectExtensions
{
    public static void FixAspect(this RawImage image)
    {
        // Uses the image's current rect as the area to fit into.
        image.FixAspect(image.rectTransform.rect.size);
    }

    public static Vector2 FixAspect(this RawImage image, Vector3 originalSize)
    {
        var textureSize = new Vector2(image.texture.width, image.texture.height);

        // 拡大率(縮小率)を計算します.
        // 1. 画面の縦のサイズを画像のサイズで割ります.
        // 2. 画面の横のサイズを画像のサイズで割ります.
        // 3. 2つのうち値の小さいものの値を採用します.
        var heightRatio = originalSize.y / textureSize.y;
        var widthRatio = originalSize.x / textureSize.x;
        // Taking the smaller ratio makes the texture fit without overflowing. Example: a 200x100
        // texture in a 400x400 area gives ratios 4 and 2, so the scale is 2 and the fit is
        // 400x200.
        var scale = Mathf.Min(heightRatio, widthRatio);

        // アスペクト比を保って拡大縮小します.
        // RawImageでは RectTransform の Width,Height に値をセットすると拡大されます。
        var fitSizeDelta = textureSize * scale;

        // 親要素のRectTransformを取得する = これが制限いっぱいまで広がった時の大きさになる
        var percent = image.rectTransform.anchorMax - image.rectTransform.anchorMin;
        var parentSize = (image.transform.parent as RectTransform).rect.size;
        // sizeDelta is measured relative to the span the anchors already cover in the parent, so
        // that span is subtracted. With anchors 0..1 in a 400x400 parent, a 400x200 fit becomes
        // sizeDelta (0,-200).
        var limitSizeDelta = parentSize * percent;

        // 制限いっぱいまで広がっている時(制限値成分)を差っ引いて最終的なsizeDeltaを決める
        image.rectTransform.sizeDelta = fitSizeDelta - limitSizeDelta;

        return image.rectTransform.rect.size;
    }
}
