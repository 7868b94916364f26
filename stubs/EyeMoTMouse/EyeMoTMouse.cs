// A plain stand-in of the EyeMoTMouse gaze-mouse helper program (a console program, no eye
// tracker, no mouse control). Exe_Awake starts it as "EyeMoTMouse.exe 30" and parses its stdout:
//   - prints "StartUp" at start;
//   - stdin "mouse_on" -> "0", "mouse_off" -> "1", "PosZ" -> "mDistance@<left>@<right>@#" (eye
//     distance in mm: the current gaze point's third column, default 600), "exit" -> exits;
//     other lines are only logged; it also exits when stdin closes;
//   - streams gaze samples "EyeMoTMouse@EyeToScreen@<x>@<y>#" (screen pixels, origin top-left)
//     at the rate of its first argument (samples per second, default 30), cycling through the
//     points of the text file named by the environment variable EYEMOT_POINTS (one point a line,
//     "x y" or "x y z"; blank lines and lines starting with '#' are skipped). With no variable
//     or no file it streams nothing. The numbers are printed as they appear in the file.
// stdout carries only those lines; everything else goes to EyeMoTMouse.log beside the exe.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

internal static class EyeMoTMouse
{
    private const string DefaultDistance = "600";

    private sealed class GazePoint
    {
        public string X, Y, Z;
    }

    private static readonly object logLock = new object();
    private static readonly string logPath =
        Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location.Replace('\\', '/')), "EyeMoTMouse.log");
    private static readonly int pid = Process.GetCurrentProcess().Id;
    private static volatile GazePoint current;

    private static int Main(string[] args)
    {
        var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false));
        stdout.AutoFlush = true;
        Console.SetOut(stdout); // Console wraps it in a synchronized writer

        double rate;
        if (args.Length == 0 || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out rate) || rate <= 0)
            rate = 30;
        Log("started, args=[" + string.Join(" ", args) + "], rate=" + rate.ToString(CultureInfo.InvariantCulture) + "/s");

        List<GazePoint> points = ReadPoints(Environment.GetEnvironmentVariable("EYEMOT_POINTS"));
        Console.WriteLine("StartUp");
        if (points.Count > 0)
        {
            var streamer = new Thread(() => Stream(points, rate));
            streamer.IsBackground = true;
            streamer.Start();
        }

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string cmd = line.Trim();
            Log("stdin: " + line);
            switch (cmd)
            {
                case "mouse_on":
                    Console.WriteLine("0");
                    break;
                case "mouse_off":
                    Console.WriteLine("1");
                    break;
                case "PosZ":
                    GazePoint p = current;
                    string z = p != null && p.Z != null ? p.Z : DefaultDistance;
                    Console.WriteLine("mDistance@" + z + "@" + z + "@#");
                    break;
                case "exit":
                    Log("exit command, exiting");
                    return 0;
                default:
                    Log("unknown command ignored: " + line);
                    break;
            }
        }
        Log("stdin closed, exiting");
        return 0;
    }

    private static List<GazePoint> ReadPoints(string path)
    {
        var points = new List<GazePoint>();
        if (string.IsNullOrEmpty(path)) { Log("EYEMOT_POINTS not set: no gaze samples"); return points; }
        if (!File.Exists(path)) { Log("points file not found: " + path + ": no gaze samples"); return points; }
        int number = 0;
        foreach (string raw in File.ReadAllLines(path))
        {
            number++;
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            double unused;
            bool ok = f.Length == 2 || f.Length == 3;
            for (int i = 0; ok && i < f.Length; i++)
                ok = double.TryParse(f[i], NumberStyles.Float, CultureInfo.InvariantCulture, out unused);
            if (!ok) { Log("points file line " + number + " skipped: " + raw); continue; }
            points.Add(new GazePoint { X = f[0], Y = f[1], Z = f.Length == 3 ? f[2] : null });
        }
        Log("read " + points.Count + " gaze points from " + path);
        return points;
    }

    private static void Stream(List<GazePoint> points, double rate)
    {
        double periodMs = 1000.0 / rate;
        var clock = Stopwatch.StartNew();
        try
        {
            for (long n = 0; ; n++)
            {
                GazePoint p = points[(int)(n % points.Count)];
                current = p;
                Console.WriteLine("EyeMoTMouse@EyeToScreen@" + p.X + "@" + p.Y + "#");
                double wait = (n + 1) * periodMs - clock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep((int)Math.Ceiling(wait));
            }
        }
        catch (ThreadAbortException)
        {
            // the program is exiting
        }
        catch (Exception e)
        {
            Log("streaming stopped: " + e.Message); // e.g. the reader closed stdout
        }
    }

    private static void Log(string message)
    {
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
            + " [pid " + pid + "] " + message + "\n";
        try
        {
            lock (logLock) File.AppendAllText(logPath, line);
        }
        catch (Exception)
        {
            // logging must never disturb stdout
        }
    }
}
