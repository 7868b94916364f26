/*
 * Runs two instances of the program, feeds them typed commands and reads back their printed scene
 * state to check what passes between an observer and a player over a TCP link on this machine.
 * Link brings both to the Main scene, starts the observer's server, takes the address it prints
 * and types it into the player, and returns only once the observer logs the connection. All but
 * one test start from that pair. Tests run one at a time, which matters because Link and several
 * tests set process-wide environment variables around a Start. Dispose kills the launched
 * instances after each test. Texture pulls a texture description out of a shown RawImage so that
 * two screens can be compared.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Observer and player as two instances of the program, linked over TCP on this machine.</summary>
public class LinkTests : System.IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this runs after every test, even a failed one,
    /// and no program is left running into the next test.
    /// </summary>
    public void Dispose() => App.KillAll();

    /// <summary>Both go to Main; the observer starts its server, the player types its address and starts.</summary>
    internal static (App observer, App player) Link(string observerFolder = null, string playerFolder = null, string observerLanguage = null)
    {
        // LANG is saved so that only the observer starts under observerLanguage. A null
        // observerLanguage falls back to the saved value, and restoring it before the player
        // starts gives the player the runner's own setting.
        string language = System.Environment.GetEnvironmentVariable("LANG");
        System.Environment.SetEnvironmentVariable("LANG", observerLanguage ?? language);
        App observer = new App(observerFolder).Start();
        System.Environment.SetEnvironmentVariable("LANG", language);
        App player = new App(playerFolder).Start();
        // Both click through the licence and choose Someone. The leading wait gives the Title
        // scene time to appear before the clicks.
        foreach (App app in new[] { observer, player }) app.Type("wait 1", "click Licence_Yes", "click Someone_Button");
        // The server button is only clicked once the observer has reached Main.
        observer.WaitFor("Scenes: Replaced, Main");
        observer.Type("wait 1", "click StartServer_Button");
        // The capture group, the dotted address, is what WaitFor hands back here, and it is then
        // typed into the player.
        string address = observer.WaitFor(@"Server started on ([0-9.]+):");
        player.WaitFor("Scenes: Replaced, Main");
        // This is typed only after the player reaches Main and the observer's server has started,
        // so the client connects to a listening server.
        player.Type("wait 1", "type IP_Input " + address, "click StartClient_Button");
        // Returning only after this log line lets callers send to the player at once.
        observer.WaitFor("Client connected");
        return (observer, player);
    }

    /// <summary>
    /// Takes the size-and-id part after texture= on an enabled RawImage, so "... texture=340x340
    /// #a1" gives "340x340 #a1". A disabled or unmatched image gives an empty string, which is why
    /// callers check that the result is not empty.
    /// </summary>
    static string Texture(string shown) => Regex.Match(shown, @"RawImage enabled=True .*texture=(\S+ #\w+)").Groups[1].Value;

    [Fact]
    public void PlayerLinksAndHidesItsSetup()
    {
        var (observer, player) = Link();
        player.Type("wait 1");
        // ShowUntil re-shows IP_Text, with 10 as its limit, until "Observed:" appears. The
        // observer then shows its own address and the player's address.
        Assert.Matches(@"IP Address Observer:([0-9.]+), Observed:[0-9.]+", observer.ShowUntil("IP_Text", "Observed:", 10));
        // Once linked, the player's connection panel is hidden.
        Assert.Contains("[show] Client_UI active=False", player.Show("Client_UI"));

        // The player's Close ends the link; then the observer can close its server.
        player.Type("click SendClose_Button");
        observer.WaitFor(@"\[Server\] Client connection closed");
        observer.Type("click CloseServer_Button");
        observer.WaitFor(@"\[Server\] Server closed");
        player.Run();
        observer.Run();
    }

    [Fact]
    public void CardsShowOnBothScreensAndFollowTheDrag()
    {
        var (observer, player) = Link();
        // Two Level_Up clicks come before the cards are shown, and the level button's label is
        // checked against the expected text.
        observer.Type("wait 1", "click Level_Up", "click Level_Up", "click Card_Button", "wait 1");
        Assert.Contains(@"text=""視力\n0.036""", observer.Show("CardLevel_Button"));
        // The two card slots must show different textures; otherwise the later swap could not be
        // seen.
        string graded = Texture(observer.Show("Server_GradingCard_RawImage_1")), plain = Texture(observer.Show("Server_GradingCard_RawImage_2"));
        Assert.NotEqual("", graded);
        Assert.NotEqual(graded, plain);
        player.Type("wait 1");
        // Matching size and id means the player draws the same textures in the same slots.
        Assert.Equal(graded, Texture(player.Show("Client_GradingCard_RawImage_1")));
        Assert.Equal(plain, Texture(player.Show("Client_GradingCard_RawImage_2")));

        // Two more Card_Button clicks swap the slots, with the graded card now in slot 2.
        observer.Type("click Card_Button", "click Card_Button", "wait 1");
        Assert.Equal(plain, Texture(observer.Show("Server_GradingCard_RawImage_1")));
        Assert.Equal(graded, Texture(observer.Show("Server_GradingCard_RawImage_2")));
        // One more click leaves the player's first card image disabled.
        observer.Type("click Card_Button", "wait 1");
        player.Type("wait 1");
        Assert.Contains("RawImage enabled=False", player.Show("Client_GradingCard_RawImage_1"));

        // Follow mode is turned on, and then the follow card is pressed, dragged to screen point
        // 1200,700 and released.
        observer.Type("click Follow_Button", "wait 1", "down Server_GradingCard_Follow_RawImage_1", "mouse 1200 700", "wait 1", "up", "wait 1");
        string moved = Regex.Match(observer.Show("Server_GradingCard_Follow_RawImage_1"), @"position=\(\S+ \S+ \S+\)").Value;
        // The position must differ from (-3.0, 0.0, 90.0), so the drag is known to have moved the
        // card.
        Assert.NotEqual("position=(-3.0, 0.0, 90.0)", moved);
        // The player's follow card shows the same position text, so the drag was sent across.
        Assert.Contains(moved, player.Show("Client_GradingCard_Follow_RawImage_1"));
        player.Run();
        observer.Run();
    }

    [Fact]
    public void CardsAreDrawnWhenTheScreenGivesNoDpi()
    {
        // SCREEN_DPI is set to 0 only around Start and then cleared, so later instances do not
        // inherit it.
        System.Environment.SetEnvironmentVariable("SCREEN_DPI", "0");
        var app = new App().Start();
        System.Environment.SetEnvironmentVariable("SCREEN_DPI", null);
        // The server is started with no player linked, and the cards are shown on the observer
        // alone.
        app.Type("wait 1", "click Licence_Yes", "click Someone_Button", "wait 2", "click StartServer_Button", "click Card_Button", "wait 1");
        Assert.Contains("texture=340x340", app.Show("Server_GradingCard_RawImage_1"));
        app.Run();
    }

    [Fact]
    public void DwellTimeOnACardComesBackToTheObserver()
    {
        var (observer, player) = Link();
        observer.Type("wait 1", "click Card_Button", "wait 1", "click Gaze_Plot_Button", "wait 1");
        // The player's pointer rests on card 1 for about 3 seconds and on card 2 for about 1
        // second.
        player.Type("wait 2", "mouse 636 540", "enter Client_GradingCard_RawImage_1", "wait 3", "exit",
            "enter Client_GradingCard_RawImage_2", "wait 1", "exit", "wait 1");
        // The second Gaze_Plot_Button click ends the run, and the totals are then read on the
        // observer.
        observer.Type("wait 8", "click Gaze_Plot_Button", "wait 2");
        // The regexes leave timing slack: 2.80–3.39 s for the 3-second dwell and 0.80–1.39 s for
        // the 1-second dwell.
        Assert.Matches(@"text=""(2\.[89]|3\.[0-3])[0-9]\[s\]""", observer.Show("TotalTime1_Text"));
        Assert.Matches(@"text=""(0\.[89]|1\.[0-3])[0-9]\[s\]""", observer.Show("TotalTime2_Text"));
        // Card 1's share is 3 / (3 + 1) = 75%, and the regex accepts 73.0–77.9%.
        Assert.Matches(@"text=""7[3-7]\.[0-9]\[%\]""", observer.Show("Percent1_Text"));
        player.Run();
        observer.Run();
    }

    [Fact]
    public void BackgroundColourReachesThePlayerAndIsKept()
    {
        // The observer writes numbers with a decimal comma, the player reads them with a point.
        var (observer, player) = Link(observerLanguage: "de_DE.UTF-8");
        observer.Type("wait 1", "click Game_Background_2");
        // The player's camera is polled, with 5 as its limit, until the green component 0.588
        // shows up.
        Assert.Contains("backgroundColor=RGBA(0.000, 0.588, 0.000, 1.000)", player.ShowUntil("\"Main Camera\"", "0.588", 5));
        observer.Type("click Game_Background_1");
        // Background 1 sets the camera back to black on the observer first.
        Assert.Contains("backgroundColor=RGBA(0.000, 0.000, 0.000, 1.000)", observer.Show("\"Main Camera\""));
        player.Type("wait 1");
        Assert.Contains("backgroundColor=RGBA(0.000, 0.000, 0.000, 1.000)", player.Show("\"Main Camera\""));
        player.Run();
        observer.Run();

        // Restarting in the observer's folder checks that the black background was saved.
        var again = new App(observer.Folder).Start();
        // No Licence_Yes click is needed because this folder already holds the licence accepted at
        // the first start.
        again.Type("wait 1", "click Someone_Button");
        again.WaitFor("Scenes: Replaced, Main");
        Assert.Contains("backgroundColor=RGBA(0.000, 0.000, 0.000, 1.000)", again.Show("\"Main Camera\""));
        again.Run();
    }

    [Fact]
    public void PinTurnsRedWithTheReportWhenThePlayerQuits()
    {
        var (observer, player) = Link();
        // While linked, the observer's pin is green.
        Assert.Contains("color=RGBA(0.300, 1.000, 0.300, 1.000)", observer.ShowUntil("Pin_Button", "color=RGBA(0.300"));
        // Ending the player is what makes the observer show the report.
        player.Run();
        string report = observer.ShowUntil("Connection_Report", "Canvas enabled=True");
        // The report lists one result per line.
        Assert.Contains(@"text=""echo NO\nping OK""", report);
        Assert.Contains("color=RGBA(1.000, 0.000, 0.000, 1.000)", observer.Show("Pin_Button"));
        observer.Run();
    }

    [Fact]
    public void EscapeEndsTheSessionWithTheInteractionRecord()
    {
        var (observer, player) = Link();
        // Escape opens a close dialog, which OK confirms.
        observer.Type("wait 1", "key Escape", "wait 1", "click Connect_Close_Dialog/OK");
        // The (?s) flag lets .* span lines, so this matches a return to Title logged after the
        // connection.
        observer.WaitFor("(?s)Client connected.*Scenes: Replaced, Title");
        // The link check rests once the server is closed.
        observer.Type("wait 4").Show("IP_Text");
        // Only output after the last return to Title is searched, so the check covers the time
        // after the server closed.
        Assert.DoesNotContain("NullReferenceException", observer.Output.Substring(observer.Output.LastIndexOf("Scenes: Replaced, Title")));
        // Ending the session writes exactly one Interaction CSV.
        Assert.Single(Directory.GetFiles(Path.Combine(observer.Folder, "YOUR_RECORD"), "Interaction_*.csv"));
        player.Run();
        observer.Run();
    }
}
