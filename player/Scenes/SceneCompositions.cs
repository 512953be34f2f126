using System;
using System.Reflection;
using UnityEngine.Internal;

/// <summary>
/// The scene compositions: each public static method here builds the scene of its own name, as a
/// Unity scene file does. They live in one partial class, a file a scene.
/// </summary>
public static partial class SceneCompositions
{
    public static void Register()
    {
        foreach (var m in typeof(SceneCompositions).GetMethods(BindingFlags.Public | BindingFlags.Static))
            if (m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && m.Name != nameof(Register))
                Engine.Scenes[m.Name] = (Action)Delegate.CreateDelegate(typeof(Action), m);
    }
}
