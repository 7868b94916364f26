/*
 * Checks user resources and the interaction buttons, mostly on linked sessions. WithResources
 * fills an app folder before the program first runs there, with four pictures in four formats and
 * two sounds. The observer picks sounds, effects and pictures through slot dropdowns and buttons;
 * the player must then show the same position, scale or sound, choices must survive a restart in
 * the same folder, and image trace must draw and write its CSV.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>User pictures and sounds, the 3 x 10 setup, effect, sound and picture buttons, image trace.</summary>
public class InteractionTests : IDisposable
{
    public void Dispose() => App.KillAll();

    /// <summary>An app folder holding one PNG, JPG, BMP and GIF picture and two WAV sounds.</summary>
    static App WithResources()
    {
        var app = new App();
        string images = Path.Combine(app.Folder, "YOUR_RESOURCES/IMAGES"), sounds = Path.Combine(app.Folder, "YOUR_RESOURCES/SOUNDS");
        Directory.CreateDirectory(images);
        Directory.CreateDirectory(sounds);
        // Each picture gets its own size, e.g. Apple 40x20, so a shown sprite of 40x20 means Apple
        // was read.
        var kinds = new[] { ("Apple.png", ImageFormat.Png, 40, 20), ("Bear.jpg", ImageFormat.Jpeg, 30, 30), ("Cat.bmp", ImageFormat.Bmp, 20, 40), ("Duck.gif", ImageFormat.Gif, 16, 16) };
        foreach (var (name, format, w, h) in kinds)
            using (var picture = new Bitmap(w, h)) picture.Save(Path.Combine(images, name), format);
        // Two sounds, so the sound slots must list both names besides None.
        Wav.Write(Path.Combine(sounds, "Bell.wav"), 880, 0.5);
        Wav.Write(Path.Combine(sounds, "Drum.wav"), 110, 0.5);
        return app;
    }

    /// <summary>
    /// Pictures are read in the background and a button filled before its picture is read stays
    /// empty (a slow machine loses that race), so the first picture button's slot is set again.
    /// </summary>
    static void ChooseFirstPictureAgain(App app) =>
        app.Type("click Interaction_Setup_Open", "select Slot_Dropdown#21 None", "select Slot_Dropdown#21 Apple", "click Interaction_Setup_Close", "wait 0.5");

    [Fact]
    public void SetupListsTheResourcesKeepsChoicesAndMirrorsThem()
    {
        App observer = WithResources(), player = WithResources();
        // Link gets the prepared folders so both sides read the same resources.
        var (o, p) = LinkTests.Link(observer.Folder, player.Folder);
        o.Type("wait 3", "click Interaction_Setup_Open");
        // The sound order is not fixed, so both orders are accepted; the picture slots accept the
        // four names in any order.
        Assert.Matches(@"options=\[None, (Drum, Bell|Bell, Drum)\]", o.Show("Slot_Dropdown#1"));
        Assert.Contains("options=[None, FireWorks, Fire, WavePattern, Star, Puyo:Move up, Puyo:Move Down, Puyo:Move Left, Puyo:Move Right]", o.Show("Slot_Dropdown#11"));
        Assert.Matches(@"options=\[None(, (Apple|Bear|Cat|Duck)){4}\]", o.Show("Slot_Dropdown#21"));
        o.Type("select Slot_Dropdown#22 Apple", "select Slot_Dropdown#23 Cat", "select Slot_Dropdown#24 Duck", "wait 2");
        // Slots 22 to 24 were filled with Apple, Cat and Duck; the test expects them on clones #6,
        // #9 and #12.
        Assert.Contains("sprite= 40x20", o.Show("Interaction_Button(Clone)#6/Picture"));
        // BMP and GIF pictures are read by their own readers.
        Assert.Contains("sprite= 20x40", o.Show("Interaction_Button(Clone)#9/Picture"));
        Assert.Contains("sprite= 16x16", o.Show("Interaction_Button(Clone)#12/Picture"));
        p.Type("wait 1");
        Assert.Contains("caption=\"Apple\"", p.Show("Slot_Dropdown#22"));
        // The observer must have logged a passed dropdown check with 29 and no failed one.
        Assert.Contains("DropDownCheck OK! ::29", o.Output);
        Assert.DoesNotContain("DropDownCheck NG", o.Output);
        p.Run();
        o.Run();

        // Restarting in the observer's folder must bring back Apple in slot 22.
        var again = new App(observer.Folder).Start();
        again.Type("wait 1", "click Someone_Button", "wait 4", "click Interaction_Setup_Open");
        Assert.Contains("caption=\"Apple\"", again.Show("Slot_Dropdown#22"));
        again.Run();
    }

    [Fact]
    public void EffectsSoundsAndPicturesReachThePlayer()
    {
        App observer = WithResources(), player = WithResources();
        var (o, p) = LinkTests.Link(observer.Folder, player.Folder);
        o.Type("wait 3");
        ChooseFirstPictureAgain(o);
        // A click at screen point (1200, 700) after button #2 places fireworks; the player must
        // show the same world position and play the fireworks sound.
        o.Type("click Interaction_Button(Clone)#2", "mouse 1200 700", "click", "wait 0.5");
        string fireworks = Regex.Match(o.Show("Fireworks(Clone)"), @"position=\(\S+ \S+ \S+\)").Value;
        Assert.NotEqual("", fireworks);
        p.Type("wait 1");
        Assert.Contains(fireworks, p.Show("Fireworks(Clone)"));
        Assert.Contains("lastOneShot=SE_Fireworks", p.Show("Effect_Sound"));

        // #2 is clicked again before #1; the click after #1 must make the player play one of the
        // two user sounds.
        o.Type("click Interaction_Button(Clone)#2", "click Interaction_Button(Clone)#1", "click", "wait 0.5");
        p.Type("wait 1");
        Assert.Matches("lastOneShot=(Bell|Drum)", p.Show("Interaction_Sound"));

        o.Type("click Interaction_Button(Clone)#1", "click Interaction_Button(Clone)#3", "wait 0.5", "down ServerImageObject(Clone)_0", "mouse 1400 300",
            "wait 0.5", "up", "slide ServerImageObject(Clone)_0/Size/Size_Slider 2", "wait 0.5");
        // The picture was dragged to (1400, 300) and its slider set to 2; the match keeps position
        // and scale for comparison with the player's copy.
        string picture = Regex.Match(o.Show("ServerImageObject(Clone)_0"), @"position=\(\S+ \S+ \S+\) localPosition=\S+ \S+ \S+ localScale=\(2.0, 2.0, 1.0\)").Value;
        Assert.NotEqual("", picture);
        p.Type("wait 1");
        // Only the part before localPosition is compared here; the scale is checked by the next
        // line.
        Assert.Contains(picture.Substring(0, picture.IndexOf(" localPosition")), p.Show("ClientImageObject(Clone)_0"));
        Assert.Contains("localScale=(2.0, 2.0, 1.0)", p.Show("ClientImageObject(Clone)_0"));
        // Large twice and Small once are expected to go from 2.0 to 3.0 with z 1.5, on both sides.
        o.Type("click ServerImageObject(Clone)_0/Size/Large", "click ServerImageObject(Clone)_0/Size/Large", "click ServerImageObject(Clone)_0/Size/Small", "wait 0.5");
        Assert.Contains("localScale=(3.0, 3.0, 1.5)", o.Show("ServerImageObject(Clone)_0"));
        p.Type("wait 1");
        Assert.Contains("localScale=(3.0, 3.0, 1.5)", p.Show("ClientImageObject(Clone)_0"));

        // The move target is dragged to (480, 270) and clicked; after two seconds both sides must
        // show the picture at (-4.4, -2.5, 90.0).
        o.Type("click ServerImageObject(Clone)_0/Anim/Anim_Button", "down ServerImageObject(Clone)_0/Anim/Move_Target", "mouse 480 270", "wait 0.3", "up",
            "wait 0.3", "click ServerImageObject(Clone)_0/Anim/Move_Target", "wait 2");
        Assert.Contains("position=(-4.4, -2.5, 90.0)", o.Show("ServerImageObject(Clone)_0"));
        p.Type("wait 1");
        Assert.Contains("position=(-4.4, -2.5, 90.0)", p.Show("ClientImageObject(Clone)_0"));
        p.Run();
        o.Run();
    }

    [Fact]
    public void ImageTraceDrawsEachPathAndRecordsIt()
    {
        App app = WithResources().Start();
        app.Type("wait 1", "click Licence_Yes", "click Someone_Button", "wait 4");
        ChooseFirstPictureAgain(app);
        // The picture is dragged from (960, 540) through (1400, 300) to (1000, 800) before image
        // trace is switched on.
        app.Type("click Interaction_Button(Clone)#3", "wait 0.5",
            "mouse 960 540", "down ServerImageObject(Clone)_0", "mouse 1400 300", "wait 0.5", "mouse 1000 800", "wait 0.5", "up", "toggle ImageTrace_Toggle on", "wait 2");
        string trace = app.Show("ImageTrace_Canvas");
        Assert.Contains("ImageTrace_Canvas/TraceLine(Clone)", trace);
        Assert.Contains("color=RGBA(1.000, 1.000, 0.000, 1.000)", trace);
        string csv = File.ReadAllText(Directory.GetFiles(Path.Combine(app.Folder, "YOUR_RECORD"), "ImageTrace_*.csv")[0]);
        // The CSV starts with a UTF-8 byte order mark and time, then X and Y for picture 0; the
        // dragged point (1400, 300) must appear in it.
        Assert.StartsWith("\uFEFFtime[s],0[X],0[Y],", csv);
        Assert.Matches(@",1400,300,", csv);
        app.Run();
    }
}
