/*
 * Builds the persistent system object. It holds a root with DontDestroySingleObject and a system
 * canvas at sort order 100. The BGM and SE manager objects come next, and then each system module
 * is composed under the root and that canvas. Last comes a separate fade canvas at order 1000,
 * which holds a black full-screen cover. In C#, a call to a partial method that has no
 * implementing declaration does nothing, so any module left unimplemented is simply skipped.
 */
using AudioManager;
using ReturnSystem;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The persistent system root made in TitleScene: DontDestroySingleObject keeps the first one
    /// and destroys later copies. Each system module composes itself under it (one file each).
    /// </summary>
    private static GameObject SystemRoot()
    {
        var rootObject = new GameObject("SystemRoot");
        var root = rootObject.transform;
        rootObject.AddComponent<DontDestroySingleObject>();
        var canvas = Compose.Canvas("SystemCanvas", 100, root);

        Compose.UI("BGMManager", root).AddComponent<BGMManager>();
        Compose.UI("SEManager", root).AddComponent<SEManager>();

        ComposeLanguage(root, canvas.transform);
        ComposeSoundSettings(root, canvas.transform);
        ComposeHelp(root, canvas.transform);
        ComposeReturn(root, canvas.transform);
        ComposeExit(root, canvas.transform);
        ComposeCredits(root, canvas.transform);
        ComposeAppInfo(root, canvas.transform);
        ComposeGazePointer(root, canvas.transform);
        ComposeCursor3D(root, canvas.transform);

        // The fade cover lies over everything else.
        var fadeCanvas = Compose.Canvas("FadeCanvas", 1000, root);
        var fade = Compose.UI("FadeManager", fadeCanvas.transform, 0, 0, Screen.width, Screen.height);
        var cover = fade.AddComponent<Image>();
        cover.color = Color.black;
        var group = fade.AddComponent<CanvasGroup>();
        // The cover starts fully transparent and lets clicks through, so the screen below stays
        // usable until FadeManager changes this group.
        group.alpha = 0f;
        group.blocksRaycasts = false;
        fade.AddComponent<FadeManager>().Set("fadeCanvasGroup", group);
        return rootObject;
    }

    static partial void ComposeLanguage(Transform root, Transform canvas);
    static partial void ComposeSoundSettings(Transform root, Transform canvas);
    static partial void ComposeHelp(Transform root, Transform canvas);
    static partial void ComposeReturn(Transform root, Transform canvas);
    static partial void ComposeExit(Transform root, Transform canvas);
    static partial void ComposeCredits(Transform root, Transform canvas);
    static partial void ComposeAppInfo(Transform root, Transform canvas);
    static partial void ComposeGazePointer(Transform root, Transform canvas);
    static partial void ComposeCursor3D(Transform root, Transform canvas);
}
