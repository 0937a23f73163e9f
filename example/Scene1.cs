using System.IO;
using UnityEngine;

/// <summary>
/// Scene 1, the game, as the engine loads it.
/// </summary>
public static class Scene1
{
    public static void Build()
    {
    }

    public static void Show(TextWriter s)
    {
    }
}
