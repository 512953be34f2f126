using AudioManager;
using UnityEngine;

public static partial class SceneCompositions
{
    /// <summary>
    /// Credits: its button fades the cover in and slides the panel in from the left, and the
    /// character (PlayerController with its Animator) runs across; close slides the panel out.
    /// </summary>
    static partial void ComposeCredits(Transform root, Transform canvas)
    {
        var module = new GameObject("Credits");
        module.transform.SetParent(root, false);
        SESource(module);
        var credits = module.AddComponent<CreditSystem.CreditSystem>();
        var (dialogCanvas, cover, main) = Dialog(module.transform, "CreditCanvas", 130, 800, 900);
        Compose.Text("CreditTitle", main.transform, "Credits", 0, 380, 600, 80);
        Compose.Text("CreditText", main.transform,
            "Program: music by pointer, dwell and eye gaze.\n" +
            "Songs: self-composed sample tunes.\n" +
            "Art and sounds: placeholders.", 0, 100, 700, 400);
        Compose.Button("CloseButton", main.transform, credits.OnButtonClicked, 0, -380, 160, 60, "Close");
        Compose.Button("StartButton", dialogCanvas.transform, credits.OnButtonClicked, 890, -500, 100, 60, "Credits");

        // The character's stage: a 3D object run by its tweens and animator.
        var entertainment = new GameObject("Entertainment");
        entertainment.transform.SetParent(module.transform, false);
        var player = new GameObject("Player");
        player.transform.SetParent(entertainment.transform, false);
        player.transform.localPosition = new Vector3(3.8f, -1f, 0f);
        player.AddComponent<Animator>();
        var playerController = player.AddComponent<CreditSystem.PlayerController>();

        credits.Set("coverPanel", cover)
            .Set("mainPanel", main)
            .Set("playerController", playerController)
            .Set("entertainment", entertainment)
            .Set("audioClips", new[] { Clip(SEPath.CANCEL4), Clip(SEPath.PUSH_DESITION_BUTTON29) });
    }
}
