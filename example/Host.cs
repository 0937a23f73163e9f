/*
 * Runs the game without a window: a background thread queues lines from standard input, and the
 * main loop advances frames by real elapsed time, swaps scenes when the runtime asks for one, and
 * runs at most one queued command per pass once any earlier wait has passed. Commands reach the
 * scene's components by reflection, picking a component by its class name and then calling a
 * method, writing a UI control, tapping a square or printing the screen as text. LoadLevel clears
 * Inspector.shared before each build, so the scene builders share components only within one
 * scene.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// The example host: loads scene 0, runs the frames in real time and takes one command a line
/// from standard input (see README). At the end of input it stops.
/// </summary>
public static class Host
{
    /// <summary>
    /// Every echo, report and error goes through this writer, so pointing it at another TextWriter
    /// captures the whole run.
    /// </summary>
    public static TextWriter output = Console.Out;

    public static void Main(string[] args)
    {
        // Both new threads and the current one use the invariant culture, so numbers such as 2.5
        // parse and print the same on any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Reading on its own thread keeps the blocking ReadLine from stalling frames;
        // CompleteAdding at end of input lets the loop stop once the queue is drained.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        });
        // As a background thread it does not keep the process alive while it is still blocked in
        // ReadLine.
        reader.IsBackground = true;
        reader.Start();

        Application.opened += url => output.WriteLine("opened " + url);
        LoadLevel(0);
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!Runtime.quitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The step is the real time since the last frame, so a slow command or the sleep shows
            // up as a longer step rather than as extra frames.
            Frame((float)(now - last));
            last = now;
            // Frames keep running during a wait; commands are taken only after it. Example: "wait
            // 2.5" run at 10.0 s sets waitUntil to 12.5, so the next line is read on the first
            // pass at or after 12.5 s.
            if (now >= waitUntil)
            {
                if (lines.TryTake(out string line))
                {
                    output.WriteLine("> " + line);
                    // A failing command is reported and the loop goes on; the inner exception
                    // comes first so that an error thrown inside a method called by reflection
                    // shows its own message.
                    try { waitUntil = now + Run(line); }
                    catch (Exception e) { output.WriteLine("error: " + (e.InnerException ?? e).Message); }
                }
                else if (lines.IsCompleted) break;
            }
            Thread.Sleep(15);
        }
        // The loop also ends when input is finished, the queue is empty and no wait is pending;
        // only a quit set by the game or by the quit command is reported.
        if (Runtime.quitRequested) output.WriteLine("the game quit");
        PlayerPrefs.Save();
        Environment.Exit(0);
    }

    /// <summary>
    /// A scene change asked for during a frame is carried out after it; levelRequested is reset
    /// before loading, so a request made while the new scene is built survives to the next frame.
    /// </summary>
    public static void Frame(float dt)
    {
        Runtime.Frame(dt);
        if (Runtime.levelRequested >= 0)
        {
            int level = Runtime.levelRequested;
            Runtime.levelRequested = -1;
            LoadLevel(level);
        }
    }

    /// <summary>
    /// Clearing Inspector.shared after the unload keeps the new build from pointing at the old
    /// scene's components. loadedLevel is set before the build so code running during it sees the
    /// new level, and EndScene sits in finally so the bracket closes even when a build throws. Any
    /// level other than 0 builds scene 1.
    /// </summary>
    public static void LoadLevel(int level)
    {
        Runtime.UnloadScene();
        Inspector.shared.Clear();
        Application.loadedLevel = level;
        Runtime.BeginScene();
        try
        {
            if (level == 0) Scene0.Build(); else Scene1.Build();
        }
        finally
        {
            Runtime.EndScene();
        }
    }

    /// <summary>
    /// Runs one command; returns the seconds to wait before the next.
    /// </summary>
    public static double Run(string line)
    {
        // Only the first word is split off, so the argument keeps its inner spaces: "press X.Y
        // entry 2" gives "press" and "X.Y entry 2". A blank line yields no words and waits 0.
        string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return 0;
        string arg = w.Length > 1 ? w[1].Trim() : string.Empty;
        switch (w[0])
        {
            case "wait": return double.Parse(arg, CultureInfo.InvariantCulture);
            case "press": Press(arg); return 0;
            case "set": Set(arg); return 0;
            case "tap": Tap(int.Parse(arg)); return 0;
            case "show": output.Write(Show()); return 0;
            case "quit": Runtime.quitRequested = true; return 0;
        }
        throw new ArgumentException("unknown command " + w[0]);
    }

    /// <summary>
    /// The active component of that class (any, when none is active).
    /// </summary>
    public static Component Find(string className)
    {
        // Returns the first active match in Runtime.Objects order, otherwise the first inactive
        // one, and throws only when none exists. Matching uses the type's short name, so a
        // subclass does not match its base class's name.
        Component any = null;
        foreach (GameObject g in Runtime.Objects)
            foreach (Component c in g.GetComponents<Component>())
                if (c.GetType().Name == className)
                {
                    if (g.activeInHierarchy) return c;
                    if (any == null) any = c;
                }
        if (any == null) throw new ArgumentException("no " + className + " in the scene");
        return any;
    }

    // press Class.Method [entry N | button N | value]
    static void Press(string arg)
    {
        string[] w = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string[] cm = w[0].Split('.');
        Component c = Find(cm[0]);
        MethodInfo m = c.GetType().GetMethod(cm[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m == null) throw new ArgumentException("no " + w[0]);
        // A method with no parameters is called with none; with one parameter, its argument comes
        // from the rest of the command.
        object[] args = new object[m.GetParameters().Length];
        if (args.Length == 1)
        {
            string[] a = w.Length > 1 ? w[1].Split(' ') : new string[0];
            Type pt = m.GetParameters()[0].ParameterType;
            // "entry N" is the Nth lobby row, counted from 1; "button N" indexes
            // MenuInitialSettings.buttons from 0; otherwise the first word is converted to the
            // parameter's type, such as "3" for an int.
            if (pt == typeof(GameObject) && a.Length == 2 && a[0] == "entry") args[0] = LobbyEntry(int.Parse(a[1]));
            else if (pt == typeof(GameObject) && a.Length == 2 && a[0] == "button") args[0] = ((MenuInitialSettings)Find("MenuInitialSettings")).buttons[int.Parse(a[1])];
            else args[0] = Convert.ChangeType(a[0], pt, CultureInfo.InvariantCulture);
        }
        m.Invoke(c, args);
    }

    /// <summary>
    /// The pressed button of the Nth filled lobby row (1-based, as show numbers them).
    /// </summary>
    static GameObject LobbyEntry(int n)
    {
        // Counts only the rows Show lists, so "entry 2" hits the row printed as entry 2.
        List<mItem_PlayerEntry> rows = LobbyRows();
        if (n < 1 || n > rows.Count) throw new ArgumentException("no lobby entry " + n);
        return rows[n - 1].button_message.gameObject;
    }

    static Transform LobbyList()
    {
        foreach (GameObject g in Runtime.Objects)
            if (g.GetComponent<ScrollManager>() != null) return g.GetComponent<ScrollManager>().pEntrysListRoot;
        return null;
    }

    static bool Under(Transform t, Transform root)
    {
        // True when root is t or one of its ancestors; a null root never matches.
        for (; t != null && root != null; t = t.parent) if (t == root) return true;
        return false;
    }

    static List<mItem_PlayerEntry> LobbyRows()
    {
        List<mItem_PlayerEntry> rows = new List<mItem_PlayerEntry>();
        Transform list = LobbyList();
        if (list == null) return rows;
        // Inactive children are searched too, and then only active rows with player data that are
        // not empty are kept, in hierarchy order.
        foreach (mItem_PlayerEntry e in list.GetComponentsInChildren<mItem_PlayerEntry>(true))
            if (e.player_data != null && e.gameObject.activeInHierarchy && !e.IsEmpty()) rows.Add(e);
        return rows;
    }

    // set Class.field[i] VALUE
    static void Set(string arg)
    {
        // There is no RemoveEmptyEntries here, so a value with spaces keeps its text as given.
        string[] w = arg.Split(' ', 2);
        string[] cf = w[0].Split('.');
        string field = cf[1];
        int index = -1;
        if (field.EndsWith("]"))
        {
            // For "time_slider[2]" this reads index 2 and leaves the field name "time_slider";
            // without brackets the index stays -1.
            index = int.Parse(field.Substring(field.IndexOf('[') + 1).TrimEnd(']'));
            field = field.Substring(0, field.IndexOf('['));
        }
        Component c = Find(cf[0]);
        object v = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(c);
        if (index >= 0) v = ((Array)v).GetValue(index);
        string value = w.Length > 1 ? w[1] : string.Empty;
        switch (v)
        {
            case UISlider s: s.value = float.Parse(value, CultureInfo.InvariantCulture); break;
            case UIToggle t: t.value = bool.Parse(value); break;
            case UIPopupList p: p.value = value; break;
            case UIInput i: i.value = value; break;
            default: throw new ArgumentException(w[0] + " is not a slider, toggle, list or input");
        }
    }

    static void Tap(int square)
    {
        foreach (GameObject g in Runtime.Objects)
            if (g.tag == "touch_plane" && g.name == square.ToString() && g.activeInHierarchy)
            {
                Input.Tap(g);
                return;
            }
        throw new ArgumentException("no square " + square);
    }

    /// <summary>
    /// What the screen shows: the scene, the open screen and popups, the active labels and marks,
    /// the lobby and, in scene 1, the board.
    /// </summary>
    public static string Show()
    {
        // The sections come in this order: scene number, the scene's own report, labels and flags,
        // chat lines, and then the lobby entries.
        StringWriter s = new StringWriter();
        s.WriteLine("scene " + Application.loadedLevel);
        if (Application.loadedLevel == 0) Scene0.Show(s); else Scene1.Show(s);
        Transform list = LobbyList();
        foreach (GameObject g in Runtime.Objects)
        {
            // The lobby's rows are listed below, as entries.
            if (!g.activeInHierarchy || Under(g.transform, list)) continue;
            UILabel l = g.GetComponent<UILabel>();
            if (l != null && l.text.Trim() != string.Empty) s.WriteLine("  label " + g.name + ": " + l.text);
            UISprite f = g.GetComponent<UISprite>();
            if (f != null && g.name.StartsWith("flag") && f.spriteName != string.Empty) s.WriteLine("  flag " + g.name + ": " + f.spriteName);
        }
        foreach (GameObject g in Runtime.Objects)
        {
            UITextList chat = g.GetComponent<UITextList>();
            if (chat != null && g.activeInHierarchy) foreach (string line in chat.lines) s.WriteLine("  chat " + g.name + ": " + line);
        }
        int n = 0;
        // Numbering starts at 1, matching LobbyEntry.
        foreach (mItem_PlayerEntry e in LobbyRows())
            s.WriteLine("  entry " + (++n) + ": " + e.player_name.text.Trim() + " elo " + e.elo.text + " " + e.stats.text
                + " flag " + e.flag.spriteName + " time " + e.time_limit.text + " rules " + e.time_incr.text.Trim());
        return s.ToString();
    }

    /// <summary>
    /// The names of the active objects among a component's GameObject fields (its marks).
    /// </summary>
    public static string Marks(Component c, params string[] fields)
    {
        List<string> on = new List<string>();
        foreach (string f in fields)
        {
            // Only public fields are looked up; a single object is listed by its field name and an
            // active array slot as name[i], such as "mark[1]".
            object v = c.GetType().GetField(f).GetValue(c);
            if (v is GameObject g && g.activeInHierarchy) on.Add(f);
            if (v is GameObject[] a)
                for (int i = 0; i < a.Length; i++) if (a[i].activeInHierarchy) on.Add(f + "[" + i + "]");
        }
        return string.Join(" ", on);
    }
}
