/*
 * Writes the 44-byte header, whose sizes derive from the sample count, then each sample in order.
 */
using System;
using System.IO;

/// <summary>Writes a 16-bit mono PCM WAV file of a sine tone, as test data.</summary>
static class Wav
{
    public static void Write(string path, double hz, double seconds)
    {
        // The cast truncates, so 0.5 seconds gives 22050 samples.
        int rate = 44100, n = (int)(rate * seconds);
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // The chunk size leaves out the 8-byte RIFF id and size.
            w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(n * 2);
            // Amplitude 16000 keeps every sample within the range of a short.
            for (int i = 0; i < n; i++) w.Write((short)(Math.Sin(2 * Math.PI * hz * i / rate) * 16000));
        }
    }
}
