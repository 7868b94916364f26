// The start: lays out the scenes Title (build index 0) and Main (build index 1) with the
// scripts' real components, as the scene files would, then runs the engine stand-in's loop
// on the commands typed on standard input (see README).
using System;
using System.Runtime.InteropServices;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Ends the process at once, as the player does on quit, even while a script's worker
    /// thread is still blocked in a native call (a serial port probe, say).
    /// </summary>
    [DllImport("libc")]
    static extern void _exit(int status);

    static void Main()
    {
        // The scripts park pool threads in blocking reads (serial probes, helper output), so the
        // pool starts wide enough that their short tasks do not wait behind those.
        System.Threading.ThreadPool.SetMinThreads(32, 32);
        Player.AddScene("Title", Scenes.TitleScene);
        Player.AddScene("Main", Scenes.MainScene);
        Player.Run(Console.In);
        Console.Out.Flush();
        _exit(0);
    }
}
