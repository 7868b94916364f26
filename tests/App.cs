using System;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>
/// Runs the program as a user does: ./play.sh in a new app folder, commands typed on its
/// standard input, everything it prints collected.
/// </summary>
class App
{
    public static readonly string Repo = FindRepo();
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
    readonly StringBuilder output = new StringBuilder();
    Process process;

    static string FindRepo()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "play.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public string Output { get { lock (output) return output.ToString(); } }
    public string Data(string path) => Path.Combine(Folder, "Game_Data", path);

    public App Start()
    {
        var info = new ProcessStartInfo(Path.Combine(Repo, "play.sh"), Folder)
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        process = Process.Start(info);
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

    /// <summary>Types the commands and quit, then waits for the program to end.</summary>
    public string Run(params string[] commands)
    {
        if (process == null) Start();
        Type(commands).Type("quit");
        if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException(Output); }
        process.WaitForExit();
        return Output;
    }
}
