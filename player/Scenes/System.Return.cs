using AudioManager;
using UnityEngine;
using UnityEngine.InputSystem;

public static partial class SceneCompositions
{
    /// <summary>
    /// Return: its button (hidden on the title) or Shift+R opens the confirm dialog; yes raises
    /// "ReturnTo", which the scene's director answers by going back.
    /// </summary>
    static partial void ComposeReturn(Transform root, Transform canvas)
    {
        var module = new GameObject("Return");
        module.transform.SetParent(root, false);
        SESource(module);
        var returnSystem = module.AddComponent<ReturnSystem.ReturnSystem>();
        var (dialogCanvas, cover, main) = Dialog(module.transform, "ReturnCanvas", 150, 800, 400);
        Compose.Text("ReturnText", main.transform, "Go back?", 0, 80, 600, 80);
        Compose.Button("YesButton", main.transform, returnSystem.OnButtonClicked, -150, -100, 200, 80, "Yes");
        Compose.Button("NoButton", main.transform, returnSystem.OnButtonClicked, 150, -100, 200, 80, "No");
        var startButton = Compose.Button("StartButton", dialogCanvas.transform, returnSystem.OnButtonClicked, 770, 500, 100, 60, "Return");
        returnSystem.Set("coverPanel", cover)
            .Set("mainPanel", main)
            .Set("audioClips", new[] { Clip(SEPath.CANCEL4), Clip(SEPath.PUSH_DESITION_BUTTON29) })
            .Set("returnTo", Compose.Event("ReturnTo"))
            .Set("startButton", startButton.gameObject);
        returnSystem.isButtonOpenDialog = true;
        returnSystem.isShortcutOpenDialog = true;
        returnSystem.key = Key.R;
        returnSystem.startButtonHideScenes = new[] { "TitleScene" };
    }

    /// <summary>The return module's demo: the system root, and the demo director answering "ReturnTo".</summary>
    public static void ReturnSystemDemo()
    {
        SystemRoot();
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var director = new GameObject("DemoDirector").AddComponent<ReturnSystem.DemoDirector>();
        director.gameObject.Listen(Compose.Event("ReturnTo"), director.OnReturnTo);
    }
}
