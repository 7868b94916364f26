using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// Runs the program as a user does: ./play.sh in a new app folder, commands typed on its
/// standard input, everything it prints collected.
/// </summary>
class App
{
    public static readonly string Repo = FindRepo();
    public readonly string Folder;
    readonly StringBuilder output = new StringBuilder();
    Process process;
    static readonly System.Collections.Generic.List<Process> started = new System.Collections.Generic.List<Process>();

    /// <summary>
    /// Ends what the tests started and left running (after a failure): each play.sh runs in a
    /// process group of its own, with the program, its helpers and its display, and only those
    /// groups are signalled.
    /// </summary>
    public static void KillAll()
    {
        foreach (Process p in started)
        {
            Signal("TERM", p.Id);
            if (!p.WaitForExit(5000)) Signal("KILL", p.Id);
        }
        started.Clear();
    }

    static void Signal(string signal, int group) =>
        Process.Start(new ProcessStartInfo("kill", "-" + signal + " -- -" + group) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();

    static string FindRepo()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "play.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>A new app folder, or an earlier one to start the program again in it.</summary>
    public App(string folder = null)
    {
        Folder = folder ?? Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
    }

    public string Output { get { lock (output) return output.ToString(); } }
    public string Data(string path) => Path.Combine(Folder, "Game_Data", path);

    public App Start()
    {
        // setsid makes play.sh the leader of a new process group, which KillAll can end.
        var info = new ProcessStartInfo("setsid", "\"" + Path.Combine(Repo, "play.sh") + "\" \"" + Folder + "\"")
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        process = Process.Start(info);
        started.Add(process);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return this;
    }

    public App Type(params string[] commands)
    {
        foreach (string c in commands) process.StandardInput.WriteLine(c);
        process.StandardInput.Flush();
        return this;
    }

    /// <summary>Waits until the output holds a match of the pattern; returns its first group (or the match).</summary>
    public string WaitFor(string pattern, int seconds = 60)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
        {
            Match m = Regex.Match(Output, pattern);
            if (m.Success) return m.Groups.Count > 1 ? m.Groups[1].Value : m.Value;
        }
        throw new TimeoutException("no \"" + pattern + "\" in:\n" + Output);
    }

    /// <summary>What `show NAME` prints for the object and its children.</summary>
    public string Show(string name)
    {
        int from = Output.Length;
        string mark = "end-" + Guid.NewGuid().ToString("N");
        Type("show " + name, "show " + mark);
        WaitFor(mark + " not found");
        string after = Output.Substring(from);
        return after.Substring(0, after.IndexOf("[show] " + mark));
    }

    /// <summary>Shows the object once a second until what it shows holds the text (or time is up).</summary>
    public string ShowUntil(string name, string text, int seconds = 30)
    {
        string shown = Show(name);
        for (int i = 0; i < seconds && !shown.Contains(text); i++)
        {
            Type("wait 1");
            shown = Show(name);
        }
        return shown;
    }

    /// <summary>Types the commands and quit, then waits for the program to end.</summary>
    public string Run(params string[] commands)
    {
        if (process == null) Start();
        Type(commands).Type("quit");
        return Ended();
    }

    /// <summary>Waits for the program to end by itself.</summary>
    public string Ended()
    {
        if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException(Output); }
        process.WaitForExit();
        return Output;
    }
}
