/*
 * On a first start, accepting the licence hides its canvas and writes OK at the top of
 * LicenceAccept.txt, and choosing Alone opens Main with no exception printed.
 */
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void TitleTakesTheLicenceAndOpensMainAlone()
    {
        var app = new App();
        string output = app.Run("wait 1", "click Licence_Yes", "show Licence_Canvas", "click Alone_Button", "wait 3");

        Assert.Contains("Canvas enabled=False", output);
        Assert.StartsWith("OK", File.ReadAllText(app.Data("StreamingAssets/LicenceAccept.txt")));
        Assert.Contains("Scenes: Replaced, Main", output);
        Assert.DoesNotContain("[Exception]", output);
    }
}
