// A plain stand-in of the GraidingCard_Wpf grading-card window program (a console program; it
// shows no window). GraidingCardCreater and GraidingCardWPFManager start it with redirected
// stdin/stdout and parse its stdout:
//   - prints "StartUp" at start;
//   - keeps the card state it is told on stdin: "Create:<stripe mm>", "Enable:<True|False>",
//     "Move:<x>", and "code@...@" lines: 0@<enable>@<mirror>@, 1@<num>@<x>@<y>@,
//     2@<half width>@ (stripe width), 3@ (toggles the card between side 0 and side 1),
//     4@<colour index>@ (White, Blue, Red, Green, Black), 5@<bool>@ (dwell request),
//     6@<t1>@<t2>@ (dwell data from the partner);
//   - measures how many seconds the card has been shown (enabled) on side 0 and on side 1, and
//     answers a dwell request with "5@<seconds side 0>@<seconds side 1>" (current culture, F2);
//   - after each stdin line appends one line (command and full state, with the process id) to
//     GraidingCard_Wpf.log beside the exe; unknown lines are only logged;
//   - exits when stdin closes.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal static class GraidingCard_Wpf
{
    private static readonly string[] ColourNames = { "White", "Blue", "Red", "Green", "Black" };
    private static readonly string logPath =
        Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location.Replace('\\', '/')), "GraidingCard_Wpf.log");
    private static readonly int pid = Process.GetCurrentProcess().Id;
    private static readonly Stopwatch clock = Stopwatch.StartNew();

    // The card state.
    private static bool enabled, mirror;
    private static string stripe = "-", posNum = "-", posX = "-", posY = "-", dwellData = "-";
    private static int side, colour;
    private static readonly double[] dwell = new double[2];
    private static double lastAccrued;

    private static int Main()
    {
        var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false));
        stdout.AutoFlush = true;
        Console.SetOut(stdout);

        Log("started");
        Console.WriteLine("StartUp");
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            Accrue();
            string note = Handle(line.Trim());
            Log("got \"" + line + "\"" + (note == null ? "" : " (" + note + ")") + " | " + State());
        }
        Accrue();
        Log("stdin closed, exiting | " + State());
        return 0;
    }

    // Returns null when the line was applied, otherwise why it was ignored.
    private static string Handle(string cmd)
    {
        bool b;
        int n;
        if (cmd.StartsWith("Create:")) { stripe = cmd.Substring(7); return null; }
        if (cmd.StartsWith("Move:")) { posX = cmd.Substring(5); return null; }
        if (cmd.StartsWith("Enable:"))
        {
            if (!bool.TryParse(cmd.Substring(7), out b)) return "bad value, ignored";
            enabled = b;
            return null;
        }
        string[] f = cmd.Split('@');
        if (f.Length < 2 || !int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            return "unknown, ignored";
        switch (n)
        {
            case 0:
                if (f.Length < 3 || !bool.TryParse(f[1], out b)) return "bad enable, ignored";
                enabled = b;
                bool m;
                if (bool.TryParse(f[2], out m)) mirror = m;
                return null;
            case 1:
                if (f.Length < 4) return "bad move, ignored";
                posNum = f[1]; posX = f[2]; posY = f[3];
                return null;
            case 2:
                if (f[1].Length == 0) return "bad width, ignored";
                stripe = f[1];
                return null;
            case 3:
                side = 1 - side;
                return null;
            case 4:
                if (!int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out n)
                    || n < 0 || n >= ColourNames.Length) return "bad colour, ignored";
                colour = n;
                return null;
            case 5:
                // Current culture, as the partner parses it with float.Parse.
                Console.WriteLine("5@" + dwell[0].ToString("F2") + "@" + dwell[1].ToString("F2"));
                return "dwell request " + f[1] + ", answered";
            case 6:
                if (f.Length < 3) return "bad dwell data, ignored";
                dwellData = f[1] + "," + f[2];
                return null;
            default:
                return "unknown code, ignored";
        }
    }

    // Adds the time since the last call to the side the card was shown on, if it was shown.
    private static void Accrue()
    {
        double now = clock.Elapsed.TotalSeconds;
        if (enabled) dwell[side] += now - lastAccrued;
        lastAccrued = now;
    }

    private static string State()
    {
        CultureInfo inv = CultureInfo.InvariantCulture;
        return "enabled=" + enabled + " stripe=" + stripe + " side=" + side
            + " colour=" + ColourNames[colour] + " pos=" + posX + "," + posY + " num=" + posNum
            + " mirror=" + mirror + " dwell0=" + dwell[0].ToString("F2", inv)
            + "s dwell1=" + dwell[1].ToString("F2", inv) + "s lastDwellData=" + dwellData;
    }

    // Several instances may share the log: each line is one write(2) on an O_APPEND descriptor,
    // because Mono's FileMode.Append only seeks to the end once when the file is opened.
    [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags, int mode);
    [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
    [DllImport("libc")] private static extern int close(int fd);
    private const int O_WRONLY = 0x1, O_CREAT = 0x40, O_APPEND = 0x400;

    private static void Log(string message)
    {
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
            + " [pid " + pid + "] " + message + "\n";
        byte[] bytes = Encoding.UTF8.GetBytes(line);
        try
        {
            int fd = open(logPath, O_WRONLY | O_CREAT | O_APPEND, Convert.ToInt32("644", 8));
            if (fd >= 0)
            {
                write(fd, bytes, (IntPtr)bytes.Length);
                close(fd);
                return;
            }
        }
        catch (Exception)
        {
            // no libc (not Linux): fall through
        }
        try { File.AppendAllText(logPath, line); } catch (Exception) { }
    }
}
