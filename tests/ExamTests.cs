/*
 * Drives exam mode and a dwell button through App. The exam test advances by exact frame counts
 * and checks which edge picture is shown, its color, image state, position and scale, then that
 * Escape opens the close dialog. The dwell test checks that resting on a button clicks it only
 * after a delay. Dispose ends every process the tests started, even after a failure.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Exam mode and the dwell click.</summary>
public class ExamTests : IDisposable
{
    public void Dispose() => App.KillAll();

    [Fact]
    public void ExamRunsItsRoundsAlongTheEdgesToTheEnd()
    {
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes", "type Exam_Name Taro", "type Exam_Age 7", "select Exam_Sex 女", "click Exam_Start");
        app.WaitFor("Scenes: Replaced, Main");
        app.Type("wait 0.5");
        Assert.Contains("Canvas enabled=False", app.Show("UI_Canvas"));
        string first = app.Show("Exam_TopLeft");
        Assert.Contains("[show] Exam_TopLeft active=True", first);
        Assert.Contains("Image enabled=True", first);
        Assert.Contains("RawImage enabled=True color=RGBA(0.000, 0.000, 1.000, 1.000)", first);

        // Frame counts rather than seconds keep the steps repeatable: 480 frames on, the exam
        // sound has played; 1670 more, a round with other colors runs.
        app.Type("frames 480");
        Assert.Contains("lastOneShot=Exam", app.Show("Exam_Sound"));
        app.Type("frames 1670");
        // Captures the one active Exam_ picture with the shown lines beneath it, stopping at the
        // canvas's next object.
        string rainbow = Regex.Match(app.Show("Exam_Canvas"), @"Exam_Canvas/(Exam_\w+) active=True inHierarchy=True(\n\[show\]  .*|\n\[show\] Exam_Canvas/\1/.*)*").Value;
        Assert.Contains("Image enabled=False", rainbow);
        Assert.DoesNotMatch(@"RawImage enabled=True color=RGBA\((0.000, 0.000, 1.000|1.000, 0.000, 0.000), 1.000\)", rainbow);

        app.Type("frames 2900");
        string end = app.Show("Exam_UnderLeft");
        Assert.Contains("position=(-800.0, 400.0, 0.0)", end);
        Assert.Contains("RawImage enabled=True color=RGBA(1.000, 0.000, 0.000, 1.000)", end);
        Assert.Contains("Image enabled=False", end);
        // The expansion round leaves every picture at its own size.
        Assert.DoesNotMatch(@"localScale=\((?!1\.0, 1\.0, 1\.0\))", app.Show("Exam_Canvas"));
        app.Type("key Escape", "wait 0.3");
        Assert.Contains("[show] Exam_Close_Dialog active=True", app.Show("Exam_Close_Dialog"));
        app.Run();
    }

    [Fact]
    public void RestingOnADwellButtonClicksIt()
    {
        var app = new App().Start();
        // enter rests on the button without clicking; after 1 s its picture is still off, after
        // 2.5 s it is on.
        app.Type("wait 1", "click Licence_Yes", "click Someone_Button", "wait 3", "click StartServer_Button", "wait 1.5", "enter Card_Button", "wait 1");
        Assert.Contains("RawImage enabled=False", app.Show("Server_GradingCard_RawImage_1"));
        app.Type("wait 1.5");
        Assert.Contains("RawImage enabled=True", app.Show("Server_GradingCard_RawImage_1"));
        app.Run();
    }
}
