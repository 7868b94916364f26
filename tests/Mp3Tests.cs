/*
 * Checks mp3 conversion. Each test writes a one-second tone as an mp3 into a resources folder,
 * lets the program run, and then checks that the mp3 is gone and that a WAV of the same pitch lies
 * beside it. AssertTone finds the fmt and data chunks through Chunk. It checks for PCM mono at
 * 44100 Hz and 16 bits with about one second of samples, then estimates the pitch by counting sign
 * changes between loud samples.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>mp3 files become 44.1 kHz 16-bit mono WAV files (NAudio through the ACM stand-in).</summary>
public class Mp3Tests : IDisposable
{
    public void Dispose() => App.KillAll();

    /// <summary>Writes a tone of one second as an mp3 (through a WAV file and ffmpeg).</summary>
    static void Mp3(string path, double hz)
    {
        string wav = Path.ChangeExtension(path, ".tmp.wav");
        Wav.Write(wav, hz, 1);
        // ffmpeg picks the mp3 encoder from the target's extension, and -y overwrites an existing
        // file. Waiting for exit ensures the mp3 is complete before the temporary WAV is deleted.
        Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y -i " + wav + " " + path) { UseShellExecute = false }).WaitForExit();
        File.Delete(wav);
    }

    /// <summary>Checks the WAV's format and length, and counts the zero crossings of its one-second tone (away from the silence around it).</summary>
    static void AssertTone(string path, double hz)
    {
        byte[] wav = File.ReadAllBytes(path);
        int fmt = Chunk(wav, "fmt "), data = Chunk(wav, "data");
        // The format tag is 1 for PCM, and the channel count is 1.
        Assert.Equal(new short[] { 1, 1 }, new[] { BitConverter.ToInt16(wav, fmt), BitConverter.ToInt16(wav, fmt + 2) });
        Assert.Equal(44100, BitConverter.ToInt32(wav, fmt + 4));
        // Bits per sample sits 14 bytes into the fmt body.
        Assert.Equal(16, BitConverter.ToInt16(wav, fmt + 14));
        // The data chunk's size field is the 4 bytes just before its body, and halving it gives
        // the number of 16-bit samples.
        int samples = BitConverter.ToInt32(wav, data - 4) / 2, crossings = 0;
        // The tone lasts one second, and the range allows a little extra length around it.
        Assert.InRange(samples / 44100.0, 0.98, 1.1);
        int sign = 0;
        for (int i = 0; i < samples; i++)
        {
            short v = BitConverter.ToInt16(wav, data + 2 * i);
            // Samples under 1000 in magnitude are skipped, so silence and low noise cannot flip
            // the sign. Only a loud sample of the opposite sign counts as a change.
            if (Math.Abs((int)v) < 1000 || Math.Sign(v) == sign) continue;
            // The first loud sample only sets the sign and is not counted as a crossing.
            if (sign != 0) crossings++;
            sign = Math.Sign(v);
        }
        // A tone crosses twice per cycle, so 440 Hz gives about 880 crossings, and the accepted
        // range is 426.8–453.2 Hz.
        Assert.InRange(crossings / 2.0, hz * 0.97, hz * 1.03);
    }

    /// <summary>Where the body of a RIFF chunk starts.</summary>
    static int Chunk(byte[] wav, string id)
    {
        // Offset 12 skips the RIFF id, the size and the WAVE tag.
        int pos = 12;
        while (System.Text.Encoding.ASCII.GetString(wav, pos, 4) != id) pos += 8 + BitConverter.ToInt32(wav, pos + 4);
        return pos + 8;
    }

    [Fact]
    public void MusicMp3BecomesAWavEntry()
    {
        // The App is created without starting so that its folder can be filled before the program
        // looks at it.
        var app = new App();
        string bgm = Path.Combine(app.Folder, "YOUR_RESOURCES/BGM");
        Directory.CreateDirectory(bgm);
        Mp3(Path.Combine(bgm, "Song.mp3"), 440);
        app.Start().Type("wait 2", "click Licence_Yes", "click Option_Tab_0");
        // The mp3 appears by its base name after the built-in entry.
        Assert.Contains("options=[Defalt_BGM, Song]", app.Show("BGM_Dropdown"));
        app.Run();
        Assert.False(File.Exists(Path.Combine(bgm, "Song.mp3")));
        AssertTone(Path.Combine(bgm, "Song.wav"), 440);
    }

    [Fact]
    public void SoundMp3BecomesAWavThatItsButtonPlays()
    {
        // Both instances get a Chime.mp3, since both load sounds, but only the observer's folder
        // is checked afterwards.
        App observer = new App(), player = new App();
        foreach (App app in new[] { observer, player })
        {
            Directory.CreateDirectory(Path.Combine(app.Folder, "YOUR_RESOURCES/SOUNDS"));
            Mp3(Path.Combine(app.Folder, "YOUR_RESOURCES/SOUNDS/Chime.mp3"), 660);
        }
        var (o, p) = LinkTests.Link(observer.Folder, player.Folder);
        o.Type("wait 3", "click Interaction_Button(Clone)#1", "click", "wait 0.5");
        o.Show("Interaction_Button(Clone)#1");
        p.Type("wait 1");
        // lastOneShot shows the sound played on the player after the observer's button press.
        Assert.Contains("lastOneShot=Chime", p.Show("Interaction_Sound"));
        p.Run();
        o.Run();
        Assert.False(File.Exists(Path.Combine(observer.Folder, "YOUR_RESOURCES/SOUNDS/Chime.mp3")));
        AssertTone(Path.Combine(observer.Folder, "YOUR_RESOURCES/SOUNDS/Chime.wav"), 660);
    }
}
