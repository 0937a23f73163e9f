using System.IO;
using UnityEngine;
using Xunit;

// Scenes and the session are one per process, as in the game: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the example host as a player would: typed commands, with the frames of each wait run at
/// once in steps of 50 ms.
/// </summary>
public static class Drive
{
    static Drive()
    {
        Application.opened += url => Host.output.WriteLine("opened " + url);
    }

    /// <summary>
    /// A new player (an empty prefs file, or the given kept values), scene 0 loaded.
    /// </summary>
    public static void Start(string prefsJson = null)
    {
        Runtime.Rethrow = true;
        // A new start: nothing kept from an earlier one.
        foreach (GameObject g in Runtime.Objects) Object.DestroyImmediate(g);
        Runtime.levelRequested = -1;
        Runtime.quitRequested = false;
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "checkers-test-" + System.Guid.NewGuid().ToString("N") + ".json");
        if (prefsJson != null) File.WriteAllText(PlayerPrefs.path, prefsJson);
        PlayerPrefs.Reload();
        SessionManager.Load();
        Host.LoadLevel(0);
        Frames(0.1);
    }

    /// <summary>
    /// Runs the commands; returns what they printed.
    /// </summary>
    public static string Run(params string[] commands)
    {
        StringWriter w = new StringWriter();
        Host.output = w;
        foreach (string c in commands) Frames(Host.Run(c));
        return w.ToString();
    }

    public static void Frames(double seconds)
    {
        for (double t = 0; t < seconds; t += 0.05) Host.Frame(0.05f);
        Host.Frame(0.05f);
    }

    public static T Find<T>() where T : Component
    {
        return (T)Host.Find(typeof(T).Name);
    }
}
