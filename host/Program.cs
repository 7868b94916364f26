// The start: lays out the scenes Title (build index 0) and Main (build index 1) with the
// scripts' real components, as the scene files would, then runs the engine stand-in's loop
// on the commands typed on standard input (see README).
using System;
using UnityEngine;

static class Program
{
    static void Main()
    {
        Player.AddScene("Title", Scenes.TitleScene);
        Player.AddScene("Main", Scenes.MainScene);
        Player.Run(Console.In);
        Environment.Exit(0);
    }
}
