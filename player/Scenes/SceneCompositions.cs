using UnityEngine.Internal;

/// <summary>Registers every scene composition by the scene name the code loads.</summary>
public static partial class SceneCompositions
{
    public static void Register()
    {
        Engine.Scenes["TitleScene"] = TitleScene;
    }
}
