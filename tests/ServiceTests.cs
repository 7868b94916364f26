/*
 * Exercises the pairing and upload services. ToMain starts an instance, brings it to Main and
 * waits for a successful HTTP post. One test pairs a player with the observer's four-character
 * code after a wrong code is refused; the other compares an uploaded CSV with the local record
 * byte for byte.
 */
using System;
using System.IO;
using Xunit;

/// <summary>Pairing codes and CSV uploads through the web services' stand-ins (stubs/services/start.sh).</summary>
public class ServiceTests : IDisposable
{
    public void Dispose() => App.KillAll();

    static App ToMain()
    {
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes", "click Someone_Button");
        // Waiting for this post ensures the service answered before the test clicks on.
        app.WaitFor("HttpPost OK: OK");
        return app;
    }

    [Fact]
    public void PlayerPairsByTheObserversCodeAndAWrongCodeIsRefused()
    {
        App observer = ToMain(), player = ToMain();
        observer.Type("click Observer_Button");
        // The code is the four word characters logged after "code:".
        string code = observer.WaitFor(@"code:(\w{4})");
        player.Type("type Code_Input ZZZZ", "click Player_Button", "wait 1");
        Assert.Contains(@"text=""Pairing Code is incorrect.""", player.Show("Pairing_Dialog"));
        // The error dialog is dismissed and the correct code entered.
        player.Type("click Pairing_OK", "type Code_Input " + code, "click Player_Button");
        player.WaitFor(@"\[Client\] Connected");
        observer.WaitFor("Client connected");
        player.Run();
        observer.Run();
    }

    [Fact]
    public void GazePlotRecordIsUploadedByteForByte()
    {
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes", "click Alone_Button", "wait 2", "key X", "click Gaze_Plot_Button", "wait 1", "click Gaze_Plot_Button");
        // The logged file name locates both the local copy and the uploaded copy.
        string name = app.WaitFor(@"Uploaded (EyeMoT3D_Vision_\d+_\d+\.csv)");
        app.Run();
        Assert.Equal(File.ReadAllBytes(Path.Combine(app.Folder, "YOUR_RECORD", name)), File.ReadAllBytes(Path.Combine("/tmp/eyemot-services/uploads", name)));
    }
}
