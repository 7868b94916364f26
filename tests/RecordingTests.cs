/*
 * Tests the recorder in two ways. End to end, a small-screen run records twice, and ffprobe checks
 * each movie's video size, audio rate and stream lengths, along with the files beside it. In
 * process, the recorder component is built directly and its private audio callback is fed through
 * reflection; the resulting WAV is then checked field by field against the 44-byte header layout.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Recording a gaze-plot run to a movie, and the WAV file the recorder writes.</summary>
public class RecordingTests : IDisposable
{
    public void Dispose() => App.KillAll();

    [Fact]
    public void RecordedRunBecomesAMovieAndAThumbnail()
    {
        // The screen size is set only around Start and is asserted below as the movie's video
        // size.
        Environment.SetEnvironmentVariable("SCREEN_WIDTH", "320");
        Environment.SetEnvironmentVariable("SCREEN_HEIGHT", "180");
        var app = new App().Start();
        Environment.SetEnvironmentVariable("SCREEN_WIDTH", null);
        Environment.SetEnvironmentVariable("SCREEN_HEIGHT", null);
        // Recording is switched on, and one gaze-plot run of about 4 seconds is made.
        app.Type("wait 1", "click Licence_Yes", "click Alone_Button", "wait 2", "toggle Record_Toggle on", "click Gaze_Plot_Button", "wait 4", "click Gaze_Plot_Button");
        app.WaitFor("P_end");
        string record = Path.Combine(app.Folder, "YOUR_RECORD");
        // This waits until the countdown canvas is hidden before the next recording starts.
        app.ShowUntil("Countdown_Canvas", "Countdown_Canvas active=False");
        Assert.Contains(@"text=""Timeout Countdown:", app.Show("Countdown_Canvas"));
        // A second recording in the same Main makes its own movie; a start and stop while that
        // movie is still being made record nothing and leave it whole.
        app.Type("click Gaze_Plot_Button", "wait 1", "click Gaze_Plot_Button", "wait 1.5", "click Gaze_Plot_Button",
            "click Gaze_Plot_Button", "click Gaze_Plot_Button", "click Gaze_Plot_Button");
        // Two P_end lines mean both recordings finished.
        app.WaitFor("(?s)P_end.*P_end");
        app.ShowUntil("Countdown_Canvas", "Countdown_Canvas active=False");
        app.Run();
        Assert.DoesNotContain("ObjectDisposedException", app.Output);

        // Exactly two movies confirm that the quick start and stop pairs added none.
        string[] movies = Directory.GetFiles(record, "EyeMoT3D_Vision_*.mp4");
        Assert.Equal(2, movies.Length);
        foreach (string movie in movies)
        {
            string name = Path.ChangeExtension(movie, null);
            Assert.True(File.Exists(name + ".csv"));
            Assert.True(File.Exists(name + ".png"));
            // No directory named like the movie is left behind.
            Assert.False(Directory.Exists(name));
            var probe = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe",
                "-v error -show_entries stream=codec_type,width,height,sample_rate,duration -of compact " + movie)
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Compact output gives one line per stream, such as
            // codec_type=video|width=320|height=180|....
            string streams = probe.StandardOutput.ReadToEnd();
            Assert.Contains("codec_type=video|width=320|height=180", streams);
            Assert.Contains("codec_type=audio|sample_rate=44100", streams);
            // The frame rate comes from the time played, so picture and sound last as long.
            var durations = Regex.Matches(streams, @"duration=([\d.]+)");
            // The first two durations found may differ by at most 0.3 s.
            Assert.InRange(double.Parse(durations[0].Groups[1].Value) - double.Parse(durations[1].Groups[1].Value), -0.3, 0.3);
        }
    }

    [Fact]
    public void WavHeaderDescribesTheSamples()
    {
        // A fresh folder keeps this run's WAV apart from other runs.
        string folder = Path.Combine(Path.GetTempPath(), "wav-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "YOUR_RECORD", "run"));
        // The recorder writes under YOUR_RECORD relative to the current directory, so that
        // directory is changed first.
        Directory.SetCurrentDirectory(folder);
        var recorder = new GameObject("Recorder").AddComponent<AudioCreateAndMakeMovie>();
        FieldInfo Field(string name) => typeof(AudioCreateAndMakeMovie).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        // The private date field names the subfolder, and "run" was created above.
        Field("date").SetValue(recorder, "run");
        recorder.RecAudio_Start();
        MethodInfo filter = typeof(AudioCreateAndMakeMovie).GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.NonPublic);
        // Five buffers of 2048 floats with 2 channels, as the audio callback would receive them.
        for (int i = 0; i < 5; i++) filter.Invoke(recorder, new object[] { new float[2048], 2 });
        while ((int)Field("audio_async_end").GetValue(recorder) < 5) Thread.Sleep(10);
        recorder.RecAudio_Stop();

        byte[] wav = File.ReadAllBytes(Path.Combine(folder, "YOUR_RECORD", "run", "recTest.wav"));
        // The size is the 44-byte header plus 5 × 2048 samples × 2 bytes = 20524 bytes.
        Assert.Equal(44 + 5 * 2048 * 2, wav.Length);
        Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
        // The RIFF size counts everything after the first 8 bytes.
        Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
        Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
        // These are format tag 1 (PCM) and 2 channels.
        Assert.Equal(new short[] { 1, 2 }, new[] { BitConverter.ToInt16(wav, 20), BitConverter.ToInt16(wav, 22) });
        // The byte rate is 44100 × 2 channels × 2 bytes = 176400.
        Assert.Equal(new[] { 44100, 44100 * 4 }, new[] { BitConverter.ToInt32(wav, 24), BitConverter.ToInt32(wav, 28) });
        // The block align is 2 channels × 2 bytes = 4, and there are 16 bits per sample.
        Assert.Equal(new short[] { 4, 16 }, new[] { BitConverter.ToInt16(wav, 32), BitConverter.ToInt16(wav, 34) });
        Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
        // The data size is 20524 − 44 = 20480 bytes.
        Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));
    }
}
