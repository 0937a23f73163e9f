/*
 * Starts the example host under dotnet in a child process and points its prefs and log files to
 * fresh paths through environment variables. Command lines go to its standard input, and
 * everything it prints is collected in one buffer. Show and WaitFor read from that buffer, and
 * Dispose stops the process and deletes both files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// A player running the example host in its own process (its own prefs file), typing commands and
/// reading what show prints.
/// </summary>
public sealed class Client : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    /// <summary>
    /// The GUID keeps the prefs of two players in one test apart.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "checkers-client-" + Guid.NewGuid().ToString("N") + ".json");

    public Client(string prefsJson)
    {
        File.WriteAllText(prefs, prefsJson);
        // Climbs four directories from the test output, then reuses the configuration directory's
        // name (the parent of the base directory) under example/bin.
        string dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "example", "bin",
            new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "..")).Name, "net10.0", "Example.dll"));
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        info.Environment["CHECKERS_PREFS"] = prefs;
        info.Environment["CHECKERS_LOG"] = prefs + ".log";
        process = Process.Start(info);
        // Output arrives on another thread, so every access to the buffer takes its lock.
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public void Send(params string[] lines)
    {
        foreach (string l in lines) process.StandardInput.WriteLine(l);
        process.StandardInput.Flush();
    }

    /// <summary>
    /// What show prints now.
    /// </summary>
    public string Show()
    {
        // Only text printed after this mark counts, so earlier output can't match.
        int mark;
        lock (output) mark = output.Length;
        Send("show", "wait 0");
        for (Stopwatch w = Stopwatch.StartNew(); w.Elapsed.TotalSeconds < 60; Thread.Sleep(20))
            lock (output)
            {
                string shown = output.ToString(mark, output.Length - mark);
                // The host echoes each command it reads as "> wait 0". The text before that echo
                // is what show printed.
                int end = shown.IndexOf("> wait 0" + Environment.NewLine);
                if (end >= 0) return shown.Substring(0, end);
            }
        Assert.Fail("show printed nothing in 60 s");
        return null;
    }

    /// <summary>
    /// Shows until the screen holds the text (or, with absent, no longer holds it).
    /// </summary>
    public string WaitFor(string text, int seconds = 30, bool absent = false)
    {
        string shown = string.Empty;
        for (Stopwatch w = Stopwatch.StartNew(); w.Elapsed.TotalSeconds < seconds; Thread.Sleep(200))
        {
            shown = Show();
            // True when the text is present and absent is false, or when it is missing and absent
            // is true.
            if (shown.Contains(text) != absent) return shown;
        }
        Assert.Fail((absent ? "still shows " : "never showed ") + text + " in\n" + shown);
        return shown;
    }

    public string Prefs { get { return File.ReadAllText(prefs); } }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree. WaitForExit makes sure the host has gone before
        // its files are deleted.
        if (!process.HasExited) process.Kill(true);
        process.WaitForExit();
        File.Delete(prefs);
        File.Delete(prefs + ".log");
    }
}
