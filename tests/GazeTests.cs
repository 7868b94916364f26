/*
 * Tests gaze features in stand-alone sessions fed fixed points through EYEMOT_POINTS, in linked
 * sessions, and through the heat-map calculator called directly. StandAlone writes the points,
 * sets the variable only around Start and clears it again. Results are read from shown objects,
 * the CSV and PNG files under YOUR_RECORD, and the mouse helper's log.
 */
using System;
using System.IO;
using System.Linq;
using HeatMap_Calc;
using UnityEngine;
using Xunit;

/// <summary>Gaze plot, heat map, gaze trace, the gaze-mouse helper and stand-alone mode.</summary>
public class GazeTests : IDisposable
{
    public void Dispose() => App.KillAll();

    /// <summary>A stand-alone session fed by the helper stand-in with 40 points near (400, 300) and 10 near (1500, 800).</summary>
    static App StandAlone(params string[] options)
    {
        var app = new App();
        Directory.CreateDirectory(app.Folder);
        string points = Path.Combine(app.Folder, "points.txt");
        // Points 0 to 39 cycle x over 400 to 403 and y over 300 to 302; points 40 to 49 run x from
        // 1540 to 1549 at y 800, e.g. i = 45 gives "1545 800".
        File.WriteAllLines(points, Enumerable.Range(0, 50).Select(i => i < 40 ? (400 + i % 4) + " " + (300 + i % 3) : (1500 + i) + " 800"));
        // Set just before Start so the started process inherits it, and removed afterwards so
        // later sessions start without it.
        Environment.SetEnvironmentVariable("EYEMOT_POINTS", points);
        app.Start().Type("wait 1", "click Licence_Yes").Type(options).Type("click Alone_Button");
        Environment.SetEnvironmentVariable("EYEMOT_POINTS", null);
        app.WaitFor("Scenes: Replaced, Main");
        return app;
    }

    [Fact]
    public void GazePlotRecordsTheSamplesAndShowsTheHeatMapAndLines()
    {
        App app = StandAlone();
        app.Type("wait 1", "key X", "click Gaze_Plot_Button", "wait 2", "click Gaze_Plot_Button", "wait 3");
        Assert.Contains("sprite= 1920x1080", app.Show("HeatMap_Canvas"));
        Assert.Contains("sprite= 1920x1080", app.Show("Line_Canvas"));
        string csv = Directory.GetFiles(Path.Combine(app.Folder, "YOUR_RECORD"), "EyeMoT3D_Vision_*.csv").Single();
        // Point (400, 300) is expected as 400 and 780, that is y turned as 1080 - 300.
        Assert.Contains(",400,780,", File.ReadAllText(csv));
        Assert.Equal(3, Directory.GetFiles(Path.Combine(app.Folder, "YOUR_RECORD"), "EyeMoT3D_Vision_*.png").Length);
        app.Type("click Gaze_Plot_Button");
        Assert.Contains("[show] HeatMap_Canvas active=False", app.Show("HeatMap_Canvas"));

        // A second, longer plot's CSV holds its own times only, from its first sample on.
        app.Type("wait 1", "click Gaze_Plot_Button", "wait 3", "click Gaze_Plot_Button", "wait 3").Show("HeatMap_Canvas");
        // The second plot's CSV is the file other than the first.
        string second = Directory.GetFiles(Path.Combine(app.Folder, "YOUR_RECORD"), "EyeMoT3D_Vision_*.csv").Single(f => f != csv);
        // Time values below the #GameTime line must begin under 0.1 s and stay sorted, so the
        // second plot counts from its own first sample.
        float[] times = File.ReadAllLines(second).SkipWhile(l => !l.StartsWith("#GameTime")).Skip(1).Where(l => l != "")
            .Select(l => float.Parse(l.Split(',')[0])).ToArray();
        Assert.True(times[0] < 0.1f);
        Assert.Equal(times.OrderBy(t => t), times);
        app.Run();
    }

    [Fact]
    public void GazeTraceDrawsWithTheOptionsAndFades()
    {
        App app = StandAlone("click Option_Tab_2", "slide GazeTrace_Enable 1", "click GazeTrace_Width_Plus", "select GazeTrace_Color Blue");
        app.Type("wait 1", "key X", "wait 1");
        string trace = app.Show("GazeTrace_Canvas");
        Assert.Contains("Image enabled=True color=RGBA(0.000, 0.000, 1.000, 1.000)", trace);
        // The length varies and is matched loosely; the height must be 6.0 after one Plus click.
        Assert.Matches(@"sizeDelta=\([0-9.]+, 6\.0\)", trace);
        app.Type("key X", "wait 4");
        // Four seconds after turning gaze off, the trace canvas must have no child left.
        Assert.DoesNotContain("GazeTrace_Canvas/", app.Show("GazeTrace_Canvas"));
        app.Run();
    }

    [Fact]
    public void StandAloneGazeMovesTheLabelAndVTogglesTheUi()
    {
        App app = StandAlone();
        app.Type("wait 1", "key X", "wait 1");
        // X is 400 to 403, or 1,540 to 1,549 with a separator; Y is 1080 minus the fed y, 778 to
        // 780 or 280.
        Assert.Matches(@"X=(40[0-3]|1,54[0-9]), Y=(778|779|780|280)""", app.Show("Mouse_Pos_Text"));
        app.Type("key V", "wait 0.2");
        Assert.Contains("[show] Server_UI active=False", app.Show("Server_UI"));
        app.Type("key V", "wait 0.2");
        Assert.Contains("[show] Server_UI active=True", app.Show("Server_UI"));
        app.Type("click PosZ_Button");
        app.WaitFor(@"eyePosZ\(600\.0, 600\.0\)");
        app.Run();
    }

    [Fact]
    public void HelperTogglesWithXAndItsEyeDistanceReachesTheObserver()
    {
        var (observer, player) = LinkTests.Link();
        player.Type("key X", "wait 0.5");
        Assert.Contains("color=RGBA(1.000, 1.000, 1.000, 1.000)", player.Show("Server_UI/Gaze_Button"));
        player.Type("click PosZ_Button");
        observer.WaitFor(@"eyePosZ\(600\.0, 600\.0\)");
        player.Run();
        observer.Run();
        // The helper's log on the player side must show the mouse_on line it got on standard input
        // after key X.
        Assert.Contains("stdin: mouse_on", File.ReadAllText(Path.Combine(player.Folder, "EyeMoTMouse/EyeMoTMouse.log")));
    }

    [Fact]
    public void HeatMapIsHottestWhereMostPointsFellAndLinesJoinThem()
    {
        // Calc_Class writes under the current directory, as the YOUR_RECORD paths read below show,
        // so a fresh folder is made current.
        string folder = Path.Combine(Path.GetTempPath(), "calc-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "Game_Data"));
        Directory.SetCurrentDirectory(folder);
        int[,] pos = { { 100, 100 }, { 105, 102 }, { 101, 99 }, { 300, 100 }, { 300, 200 } };
        var calc = new Calc_Class();
        // Same points and 400 x 300 area twice, with a different flag set each time; the heat map
        // and the line picture are then read.
        calc.Calc(pos, new[] { 400, 300 }, 5, 30, true, false, false, "t", "");
        calc.Calc(pos, new[] { 400, 300 }, 5, 30, false, true, false, "t", "");

        Texture2D heat = GazeView.ReadPng(Path.Combine(folder, "YOUR_RECORD/t_HM.png"));
        Color[] hp = heat.GetPixels();
        // Pixels are indexed row * 400 + column: three points near (100, 100) make that pixel red
        // and opaque, the lone (300, 100) green, and (50, 250) far from all stays clear.
        Assert.True(hp[100 * 400 + 100].r > 0.95f && hp[100 * 400 + 100].g < 0.05f && hp[100 * 400 + 100].a > 0.55f);
        Assert.True(hp[100 * 400 + 300].g > 0.9f && hp[100 * 400 + 300].r < 0.1f);
        Assert.Equal(0f, hp[250 * 400 + 50].a);

        Color[] lp = GazeView.ReadPng(Path.Combine(folder, "YOUR_RECORD/t_Line.png")).GetPixels();
        // (200, 100) lies on the segment from (101, 99) to (300, 100), (300, 150) on the one from
        // (300, 100) to (300, 200), and (200, 150) on none.
        Assert.Equal(1f, lp[100 * 400 + 200].a);
        Assert.Equal(1f, lp[150 * 400 + 300].a);
        Assert.Equal(0f, lp[150 * 400 + 200].a);
    }
}
