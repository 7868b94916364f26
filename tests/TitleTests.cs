/*
 * Each test changes something on the Title scene, ends the program, and starts a new App on the
 * same Folder to check that the change was saved and read back. The changes covered are the
 * licence answer, trace and background options, palette swatches, mixer volumes and the music
 * choice.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The Title scene's jobs, each across a restart of the program in the same app folder.</summary>
public class TitleTests : System.IDisposable
{
    public void Dispose() => App.KillAll();

    static string Licence(App app) => File.ReadAllText(app.Data("StreamingAssets/LicenceAccept.txt"));

    [Fact]
    public void LicenceNoQuitsAndAsksAgainYesIsRecordedAndKept()
    {
        var app = new App().Start();
        // Licence_No ends the program by itself, and the answer is written as "No".
        app.Type("wait 1", "click Licence_No").Ended();
        Assert.Equal("No", Licence(app).Trim());

        var again = new App(app.Folder);
        // A "No" is not kept as acceptance, so the licence canvas shows again.
        Assert.Contains("Canvas enabled=True", again.Start().Show("Licence_Canvas"));
        again.Run("click Licence_Yes");
        string[] record = File.ReadAllLines(again.Data("StreamingAssets/LicenceAccept.txt"));
        // Only the key before the first colon on each line is compared, in order.
        Assert.Equal(new[] { "OK", "Date", "UserName", "Host", "OS", "CPU", "GPU", "GPU_API", "Memory" },
            record.Select(l => l.Split(':')[0]).ToArray());

        var third = new App(app.Folder).Start();
        Assert.Contains("Canvas enabled=False", third.Show("Licence_Canvas"));
        third.Run();
    }

    [Fact]
    public void TitleShowsTheAddressAndExitQuits()
    {
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes");
        Assert.Matches(@"text=""IP Address: [0-9.]+""", app.Show("IP_Text"));
        app.Type("click Exit_Button").Ended();
    }

    [Fact]
    public void OptionsAreKeptAndTheDefaultsDialogPutsThemBack()
    {
        var app = new App();
        app.Run("wait 1", "click Licence_Yes", "click Background_2", "click Card_Color_0", "click Option_Tab_2", "slide GazeTrace_Enable 1",
            "click GazeTrace_Time_Minus", "click GazeTrace_Time_Minus", "click GazeTrace_Width_Minus", "select GazeTrace_Color Black");

        // Loaded values equal to the controls' own (time at its minimum, colour 0) still reach the trace.
        var again = new App(app.Folder).Start();
        // Moving the pointer over time draws a trace to check against the loaded settings.
        again.Type("wait 1", "click Option_Tab_2", "mouse 100 100", "wait 0.7", "mouse 400 400", "wait 0.1", "mouse 600 300");
        Assert.Contains("Image enabled=True color=RGBA(0.000, 0.000, 0.000, 1.000)", again.Show("GazeTrace_Canvas"));
        Assert.Contains(@"text=""On""", again.Show("GazeTrace_Enable_Text"));
        // Two Minus clicks take the time from the default 3s to 1s.
        Assert.Contains(@"text=""1s""", again.Show("GazeTrace_Time_Text"));
        // One Minus click takes the width from the default 5px to 4px.
        Assert.Contains(@"text=""4px""", again.Show("GazeTrace_Width_Text"));
        Assert.Contains(@"caption=""Black""", again.Show("GazeTrace_Color"));
        again.Type("click Option_Tab_1");
        // The selected background and card colour are shown at 1.2 scale.
        Assert.Contains("localScale=(1.2, 1.2, 1.0)", again.Show("Background_2"));
        Assert.Contains("localScale=(1.2, 1.2, 1.0)", again.Show("Card_Color_0"));

        // Default_Reset confirms the dialog that Default_Button opens.
        again.Type("click Default_Button", "click Default_Reset", "click Option_Tab_2");
        Assert.Contains(@"text=""3s""", again.Show("GazeTrace_Time_Text"));
        Assert.Contains(@"text=""5px""", again.Show("GazeTrace_Width_Text"));
        Assert.Contains(@"caption=""Red""", again.Show("GazeTrace_Color"));
        again.Type("click Option_Tab_1");
        Assert.Contains("localScale=(1.2, 1.2, 1.0)", again.Show("Background_0"));
        Assert.Contains("localScale=(1.2, 1.2, 1.0)", again.Show("Card_Color_1"));
        // Background_2 is no longer the selection, so no scale is shown for it.
        Assert.DoesNotContain("localScale", again.Show("Background_2"));
        again.Run();
    }

    [Fact]
    public void PaletteMixesAColourAndKeepsItsSwatches()
    {
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes", "click Option_Tab_1", "click Background_Palette_Open",
            "slide ColoPaletteSetting_Canvas_B/Red 50", "slide ColoPaletteSetting_Canvas_B/Green 60", "slide ColoPaletteSetting_Canvas_B/Blue 70",
            "click ColoPaletteSetting_Canvas_B/Palette_Save",
            "slide ColoPaletteSetting_Canvas_B/Red 10", "slide ColoPaletteSetting_Canvas_B/Green 20", "slide ColoPaletteSetting_Canvas_B/Blue 30");
        // The slider values become 10/255 = 0.039, 20/255 = 0.078 and 30/255 = 0.118.
        Assert.Contains("color=RGBA(0.039, 0.078, 0.118, 1.000)", app.Show("ColoPaletteSetting_Canvas_B/Palette_Image"));
        app.Run();

        // The latest colour, not the last swatch, is the current one after a restart.
        var again = new App(app.Folder).Start();
        again.Type("wait 1", "click Option_Tab_1", "click Background_Palette_Open", "slide ColoPaletteSetting_Canvas_B/Red 11");
        // Red 11 gives 0.043, while green and blue keep the loaded 20 and 30.
        Assert.Contains("color=RGBA(0.043, 0.078, 0.118, 1.000)", again.Show("ColoPaletteSetting_Canvas_B/Palette_Image"));
        // The saved swatch holds 50/255, 60/255 and 70/255, which are 0.196, 0.235 and 0.275.
        Assert.Contains("Image enabled=True color=RGBA(0.196, 0.235, 0.275, 1.000)", again.Show("Palette_Swatches/Swatch(Clone)"));
        // Mixing after picking a swatch leaves the swatch's colour as saved.
        again.Run("click Palette_Swatches/Swatch(Clone)", "wait 0.2", "slide ColoPaletteSetting_Canvas_B/Red 200");

        var third = new App(app.Folder).Start();
        // The swatch is unchanged after the red slider was moved once it had been picked.
        Assert.Contains("Image enabled=True color=RGBA(0.196, 0.235, 0.275, 1.000)", third.Show("Palette_Swatches/Swatch(Clone)"));
        third.Run("click Option_Tab_1", "click Background_Palette_Open", "click Palette_Swatches/Swatch(Clone)", "wait 0.2", "click ColoPaletteSetting_Canvas_B/Palette_Delete");

        var fourth = new App(app.Folder).Start();
        // After the delete, the swatch is gone on the next start.
        Assert.Contains("not found", fourth.Show("Palette_Swatches/Swatch(Clone)"));
        fourth.Run();
    }

    [Fact]
    public void VolumeStepsAndMuteSetTheMixerAndIcon()
    {
        var app = new App().Start();
        app.Type("wait 1", "click Licence_Yes", "click Option_Tab_0", "click AudioSetting_Button", "click Volume_Master/Up", "click Volume_BGM/Mute");
        // Muting puts BGM at -80.00, while Master and SE show their own levels.
        Assert.Contains("BGM=-80.00 Master=-4.11 SE=-8.45", app.Show("Mixer"));
        Assert.Contains("sprite=Volume_High", app.Show("Volume_Master/Icon"));
        Assert.Contains("sprite=Volume_Mute", app.Show("Volume_BGM/Icon"));
        app.Run();

        var again = new App(app.Folder).Start();
        again.Type("wait 1");
        // The mixer levels are applied at start, before any settings screen is opened.
        Assert.Contains("BGM=-80.00 Master=-4.11 SE=-8.45", again.Show("Mixer"));
        again.Type("click Option_Tab_0", "click AudioSetting_Button", "click Volume_BGM/Mute");
        // Unmuting shows the BGM value as 80 again.
        Assert.Contains(@"text=""80""", again.Show("Volume_BGM/Value"));
        again.Run();
    }

    [Fact]
    public void MusicChoicesListTheFilesPlayAndAreKept()
    {
        var app = new App();
        Directory.CreateDirectory(Path.Combine(app.Folder, "YOUR_RESOURCES/BGM"));
        Wav.Write(Path.Combine(app.Folder, "YOUR_RESOURCES/BGM/Alpha.wav"), 440, 1);
        Wav.Write(Path.Combine(app.Folder, "YOUR_RESOURCES/BGM/Beta.wav"), 660, 1);
        app.Start().Type("wait 1", "click Licence_Yes", "click Option_Tab_0");
        // The #2 suffix names which BGM_Dropdown is shown, and both WAV files are listed by base
        // name.
        Assert.Contains("options=[Defalt_BGM, Alpha, Beta]", app.Show("BGM_Dropdown#2"));
        app.Type("select BGM_Dropdown#2 Beta", "wait 0.2");
        // Selecting an entry plays it straight away on DefaultBGM.
        Assert.Contains("clip=Beta isPlaying=True", app.Show("DefaultBGM"));
        app.Run();

        var again = new App(app.Folder).Start();
        again.Type("wait 1");
        Assert.Contains(@"caption=""Beta""", again.Show("BGM_Dropdown#2"));
        again.Type("click Alone_Button", "wait 1");
        // In Main, the kept choice plays on the BGM object.
        Assert.Contains("clip=Beta isPlaying=True", again.Show("BGM"));
        again.Run();
    }
}
