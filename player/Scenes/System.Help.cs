/*
 * Builds two parts under the system root. One is the help dialog, HelpSystem at sorting order 140,
 * whose start button is listed for every scene in AllScenes. The other is the shortcut side: a
 * full-screen line graphic on its own canvas at order 900, drawn by MouseLineDrawer, and a
 * ShortcutManager holding that canvas and the Screenshot event. HelpSystemDemo reuses the whole
 * system root and reaches the ShortcutManager by searching its children.
 */
using AudioManager;
using HelpSystem;
using UnityEngine;
using UnityEngine.InputSystem;

public static partial class SceneCompositions
{
    /// <summary>
    /// Help: the help page (HelpSystem, Shift+H or its button, pausing the game while open), the
    /// shortcuts (ShortcutManager: Shift+P screenshot, Shift+L mouse line, Shift+C cursor) and
    /// the mouse line drawn on its own canvas over the scene.
    /// </summary>
    static partial void ComposeHelp(Transform root, Transform canvas)
    {
        var module = new GameObject("Help");
        module.transform.SetParent(root, false);
        SESource(module);
        var help = module.AddComponent<HelpSystem.HelpSystem>();
        var (dialogCanvas, cover, main) = Dialog(module.transform, "HelpCanvas", 140, 1400, 900);
        Compose.Text("HelpTitle", main.transform, "Help", 0, 380, 1200, 80);
        Compose.Text("HelpText", main.transform,
            "Choose a mode on the title screen, then play by pointer, dwell or eye gaze.\n" +
            "Shortcut keys (with Shift): H help, M mute switch, R return, P screenshot, L mouse line, C cursor.\n" +
            "Esc: exit.", 0, 100, 1200, 400);
        Compose.Button("CloseButton", main.transform, help.OnButtonClicked, 0, -380, 160, 60, "Close");
        var startButton = Compose.Button("StartButton", dialogCanvas.transform, help.OnButtonClicked, 650, 500, 100, 60, "Help");
        help.Set("coverPanel", cover)
            .Set("mainPanel", main)
            .Set("audioClips", new[] { Clip(SEPath.CANCEL4), Clip(SEPath.PUSH_DESITION_BUTTON29) })
            .Set("startButton", startButton.gameObject);
        help.key = Key.H;
        // The same AllScenes list drives the sound settings' start button, so adding a scene there
        // shows both buttons.
        help.startButtonShowScenes = AllScenes;

        // The mouse line: a line graphic over the whole screen, fed with the pointer's track.
        var lineCanvas = Compose.Canvas("MouseLine", 900, root);
        var line = Compose.UI("MouseLineRenderer", lineCanvas.transform, 0, 0, Screen.width, Screen.height);
        line.AddComponent<CanvasRenderer>();
        var renderer = line.AddComponent<UILineRenderer>();
        renderer.raycastTarget = false;
        // The line tapers from 2 to 12 and fades from transparent yellow at its start to opaque
        // red at its end.
        renderer.startThickness = 2f;
        renderer.endThickness = 12f;
        renderer.gradient = new Gradient();
        renderer.gradient.SetKeys(
            new[] { new GradientColorKey(Color.yellow, 0f), new GradientColorKey(Color.red, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) });
        // The drawer lives on the canvas object, and that canvas GameObject is what the
        // ShortcutManager receives as mouseLineDrawer.
        var drawer = lineCanvas.AddComponent<MouseLineDrawer>();
        drawer.lineRenderer = renderer;
        drawer.canvas = lineCanvas.GetComponent<Canvas>();

        var shortcuts = new GameObject("Shortcuts");
        shortcuts.transform.SetParent(root, false);
        SESource(shortcuts);
        var shortcutManager = shortcuts.AddComponent<ShortcutManager>();
        // The Screenshot event is fetched by name here and in HelpSystemDemo's listener, so the
        // two names must match for the demo to hear the shot.
        shortcutManager.Set("audioClips", new[] { Clip(SEPath.CANCEL8), Clip(SEPath.CUTTER_CLICK) })
            .Set("shotAudioClip", Clip("SE/Shutter"))
            .Set("screenshot", Compose.Event("Screenshot"))
            .Set("mouseLineDrawer", lineCanvas);
        shortcutManager.printScreenKey = Key.P;
        shortcutManager.gazeLineKey = Key.L;
        shortcutManager.corsorChangeKey = Key.C;
    }

    /// <summary>The help module's demo: the system root, and the demo director taking the screenshots.</summary>
    public static void HelpSystemDemo()
    {
        var systemRoot = SystemRoot();
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var director = new GameObject("DemoDirector").AddComponent<HelpSystem.DemoDirector>();
        // GetComponentInChildren returns the first ShortcutManager under the root, or null if none
        // is there.
        director.Set("shortcutManager", systemRoot.GetComponentInChildren<ShortcutManager>());
        director.gameObject.Listen(Compose.Event("Screenshot"), director.OnScreenshoted);
    }
}
