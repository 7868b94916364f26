/*
 * Runs the program through App against the vibeman script acting as a device on /dev/ttyUSB9, and
 * checks the channel scan, the saved vibration settings and the grading-card helper's logs on two
 * linked sessions. Device starts the script with VIBEMAN_LOG set, and the tests read that log to
 * count probes and to find the values sent. Dispose ends the App process groups first and then the
 * script, so processes stop even after a failed assertion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>The vibration device on a serial port (its stand-in on a pty) and the grading-card window helper.</summary>
public class DeviceTests : IDisposable
{
    /// <summary>
    /// Static, so all tests in this class share one log file; the probe check therefore compares
    /// counts before and after, not absolute numbers.
    /// </summary>
    static readonly string Log = Path.Combine(Path.GetTempPath(), "vibeman-" + Guid.NewGuid().ToString("N") + ".log");
    Process device;

    /// <summary>Starts the device stand-in as /dev/ttyUSB9 in the given mode.</summary>
    void Device(string mode, string version)
    {
        var info = new ProcessStartInfo(Path.Combine(App.Repo, "stubs/vibeman/vibeman.sh"), mode + " " + version) { UseShellExecute = false };
        info.EnvironmentVariables["VIBEMAN_LOG"] = Log;
        device = Process.Start(info);
        // Polls up to 50 times at 100 ms, about five seconds; if the port never appears the method
        // still returns, and the later assertions fail instead.
        for (int i = 0; i < 50 && !File.Exists("/dev/ttyUSB9"); i++) Thread.Sleep(100);
    }

    public void Dispose()
    {
        App.KillAll();
        // Tests that never call Device, such as the grading-card test, leave this null.
        if (device == null) return;
        // A plain kill sends TERM to the script's own process, not a group; the program's groups
        // were already ended by KillAll.
        Process.Start("kill", device.Id.ToString()).WaitForExit();
        device.WaitForExit(5000);
    }

    [Fact]
    public void ScanFindsABeta2DeviceAndItsChannelsAndAPickedPortIsProbedAgain()
    {
        // The script in beta2 mode with 4 is expected to be reported as "4ch".
        Device("beta2", "4");
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes", "click Option_Tab_0");
        Assert.Contains(@"text=""4ch""", app.ShowUntil("Vibeman_Channel", "4ch", 15));
        Assert.Contains(@"caption=""/dev/ttyUSB9""", app.Show("COM_Dropdown"));
        // Index 0 is the device's port, as the caption and the later check show; picking index 1
        // and waiting 8 s lets probing settle before the count is taken.
        app.Type("select COM_Dropdown 1", "wait 8");
        // Splitting on the probe word gives one more piece than there are probes, e.g. 3 probes
        // give 4 pieces; only the growth is compared, so the extra piece cancels.
        int probes = File.ReadAllText(Log).Split(new[] { "areyouvibeman" }, StringSplitOptions.None).Length;
        app.Type("select COM_Dropdown 0");
        Assert.Contains(@"text=""4ch""", app.ShowUntil("Vibeman_Channel", "4ch", 15));
        Assert.True(File.ReadAllText(Log).Split(new[] { "areyouvibeman" }, StringSplitOptions.None).Length > probes);
        app.Run();
    }

    [Fact]
    public void ScanFindsABeta1DeviceByItsCommaLinesAndSaysNoneWithoutOne()
    {
        // Started before Device, so no /dev/ttyUSB9 exists and the scan must end with "None".
        var none = new App().Start();
        none.Type("wait 1", "click Licence_Yes", "click Option_Tab_0");
        Assert.Contains(@"text=""None""", none.ShowUntil("Vibeman_Channel", "None", 20));
        none.Run();

        Device("beta1", "");
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes", "click Option_Tab_0");
        Assert.Contains(@"text=""1ch""", app.ShowUntil("Vibeman_Channel", "1ch", 15));
        // A new scan shows the spinner again (the device's port keeps it scanning for seconds).
        app.Type("click Vibeman_Search", "wait 1");
        // Shown one second after a new search, while the beta1 port still keeps the scan going, so
        // the spinner and its image must both be on.
        string spinner = app.Show("Vibeman_Spinner");
        Assert.Contains("[show] Vibeman_Spinner active=True", spinner);
        Assert.Contains("Image enabled=True", spinner);
        app.Run();
    }

    [Fact]
    public void VibrationTimeAndRelayAreKeptAndAPlayersEffectVibrates()
    {
        Device("beta2", "8");
        var title = new App();
        // Two Plus clicks and one Minus are expected to leave 250ms, and a second program in the
        // same folder must read it and the relay toggle back.
        title.Run("wait 1", "click Licence_Yes", "click Option_Tab_0", "click VibeTime_Plus", "click VibeTime_Plus", "click VibeTime_Minus", "toggle Relay_Toggle on");
        var again = new App(title.Folder).Start();
        again.Type("wait 1", "click Option_Tab_0");
        Assert.Contains(@"text=""250ms""", again.Show("VibeTime_Text"));
        Assert.Contains("isOn=True", again.Show("Relay_Toggle"));
        again.Run();

        var (observer, player) = LinkTests.Link();
        player.ShowUntil("COM_Dropdown", "ttyUSB9", 15);
        observer.Type("wait 3", "click Interaction_Button(Clone)#2", "click", "wait 1");
        // The result is unused: Show blocks until the program has answered, which paces the steps.
        observer.Show("Fireworks(Clone)");
        player.Type("wait 1");
        player.Show("Fireworks(Clone)");
        player.Run();
        observer.Run();
        // After the effect, the script's log must hold a line ending in " 9", which the player
        // sent.
        Assert.Contains(" 9\n", File.ReadAllText(Log));
    }

    [Fact]
    public void GradingCardWindowGetsTheSettingsOnBothSides()
    {
        var (observer, player) = LinkTests.Link();
        // The settings are made on the observer only; both logs are read after both programs exit.
        observer.Type("wait 1", "click WPF_Enable", "select WPF_Width 2", "click WPF_Position", "select WPF_Color Red", "key Space", "wait 2");
        observer.Show("WPF_Enable");
        player.Type("wait 1");
        player.Show("Client_UI");
        player.Run();
        observer.Run();
        string mine = File.ReadAllText(Path.Combine(observer.Folder, "GraidingCard_Wpf/GraidingCard_Wpf.log")), theirs = File.ReadAllText(Path.Combine(player.Folder, "GraidingCard_Wpf/GraidingCard_Wpf.log"));
        // Both logs must hold the same width, position and color lines; the "0@" line differs in
        // its third field, and only the observer's log holds the Create and Enable lines.
        foreach (string line in new[] { "\"0@True@False@\"", "\"2@4@\"", "\"3@\"", "\"4@2@\"", "\"Create:", "\"Enable:True\"" }) Assert.Contains(line, mine);
        foreach (string line in new[] { "\"0@True@True@\"", "\"2@4@\"", "\"3@\"", "\"4@2@\"" }) Assert.Contains(line, theirs);
    }
}
