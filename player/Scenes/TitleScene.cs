using UnityEngine;

public static partial class SceneCompositions
{
    /// <summary>The title screen, and the persistent system root the first time.</summary>
    public static void TitleScene()
    {
        SystemRoot();
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var canvas = Compose.Canvas("Canvas");
        Compose.Text("TitleText", canvas.transform, "Program", 0, 300, 800, 120);
    }
}
