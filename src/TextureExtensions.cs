/*
 * Copies and resizes textures. ToTexture2D and BakingResizeTex2D draw the source into a temporary
 * RenderTexture with Graphics.Blit and make it active. They then read its pixels into a new
 * Texture2D, restore the previously active RenderTexture and release the temporary one.
 * ScaleTexture instead resamples on the CPU with GetPixelBilinear.
 */
using UnityEngine;

public static class TextureExtensions
{
    public static Texture2D ToTexture2D(this Texture self)
    {
        var width = self.width;
        var height = self.height;

        // Texture2D を生成
        var texture2D = new Texture2D(width, height, TextureFormat.RGBA32, false);

        // 現在の RenderTexture (なければ null)
        var currentRT = RenderTexture.active;

        // Texture から RenderTexture に変換
        var renderTexture = new RenderTexture(width, height, 32);
        Graphics.Blit(self, renderTexture);

        // RenderTexture を Texture2D に変換
        RenderTexture.active = renderTexture;
        var rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
        // ReadPixels copies from whichever RenderTexture is active, so it must run after the
        // switch above and before the previous target is restored.
        texture2D.ReadPixels(rect, 0, 0);
        texture2D.Apply();

        // RenderTexture の状態を戻す
        RenderTexture.active = currentRT;
        renderTexture.Release();
        Object.Destroy(renderTexture);

        return texture2D;
    }

    //テクスチャのリサイズ
    public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        // A mip chain is requested but only level 0 is written; Apply then rebuilds the other
        // levels from it.
        var result = new Texture2D(targetWidth, targetHeight, source.format, true);
        var rpixels = result.GetPixels32(0);
        // incX reduces to 1/targetWidth, the UV step per output pixel. For example, a 64-wide
        // target steps 1/64 per column; incY works the same way for rows.
        var incX = (1.0f / source.width) * ((float)source.width / targetWidth);
        var incY = (1.0f / source.height) * ((float)source.height / targetHeight);
        for (var px = 0; px < rpixels.Length; px++)
        {
            // Pixels are walked in row-major order: px % targetWidth gives the column and floor(px
            // / targetWidth) gives the row, and both are scaled into UV space.
            rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth),
                incY * Mathf.Floor((float)px / targetWidth));
        }

        result.SetPixels32(rpixels, 0);
        result.Apply();
        return result;
    }

    public static Texture2D BakingResizeTex2D(Texture2D tex2d, int orgWidth, int orgHeight, int distWidth,
        int distHeight)
    {
        // The result keeps the original size while the source is drawn at the destination size and
        // centered. For example, an original of 100x100 and a destination of 60x40 place the image
        // at offset (20,30).
        var result = new Texture2D(orgWidth, orgHeight, TextureFormat.RGBA32, false);

        // 現在の RenderTexture (なければ null)
        var currentRT = RenderTexture.active;

        // Texture から RenderTexture に変換
        var renderTexture = new RenderTexture(distWidth, distHeight, 32);
        Graphics.Blit(tex2d, renderTexture);

        // RenderTexture を Texture2D に変換
        RenderTexture.active = renderTexture;
        var rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
        result.ReadPixels(rect, (int)((orgWidth - renderTexture.width) * 0.5f),
            (int)((orgHeight - renderTexture.height) * 0.5f));
        result.Apply();

        // RenderTexture の状態を戻す
        RenderTexture.active = currentRT;
        renderTexture.Release();
        Object.Destroy(renderTexture);

        return result;
    }
}
