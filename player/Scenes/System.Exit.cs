/*
 * Builds the exit module under the system root. It holds an SE-routed click source, the ExitSystem
 * component and a dialog canvas at sorting order 160 with its question and answer buttons. The
 * start button sits on the dialog canvas itself, outside the cover and main panel. All four
 * buttons call the same OnButtonClicked handler.
 */
using AudioManager;
using UnityEngine;
using UnityEngine.InputSystem;

public static partial class SceneCompositions
{
    /// <summary>Exit: its button or Esc opens the dialog; yes quits the program.</summary>
    static partial void ComposeExit(Transform root, Transform canvas)
    {
        var module = new GameObject("Exit");
        module.transform.SetParent(root, false);
        SESource(module);
        var exitSystem = module.AddComponent<ExitSystem.ExitSystem>();
        var (dialogCanvas, cover, main) = Dialog(module.transform, "ExitCanvas", 160, 800, 400);
        Compose.Text("ExitText", main.transform, "Quit the program?", 0, 80, 600, 80);
        Compose.Button("YesButton", main.transform, exitSystem.OnButtonClicked, -150, -100, 200, 80, "Yes");
        Compose.Button("NoButton", main.transform, exitSystem.OnButtonClicked, 150, -100, 200, 80, "No");
        Compose.Button("StartButton", dialogCanvas.transform, exitSystem.OnButtonClicked, 890, 500, 100, 60, "Exit");
        exitSystem.Set("coverPanel", cover)
            .Set("mainPanel", main)
            .Set("audioClips", new[] { Clip(SEPath.CANCEL4), Clip(SEPath.PUSH_DESITION_BUTTON29) });
        // Both flags are on, so the dialog opens from the start button and from the Escape key set
        // next.
        exitSystem.isButtonOpenDialog = true;
        exitSystem.isShortcutOpenDialog = true;
        exitSystem.key = Key.Escape;
    }
}
