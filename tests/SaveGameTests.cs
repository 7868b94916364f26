using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BayatGames.SaveGameFree;
using Xunit;

/// <summary>The SaveGame replacement round-trips the project's own classes.</summary>
public class SaveGameTests
{
    [Fact]
    public void ProjectClassesRoundTrip()
    {
        string folder = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);

        Type profile = typeof(AudioSetting_Canvas).GetNestedType("AudioSetting", BindingFlags.NonPublic).GetNestedType("AudioProfile", BindingFlags.NonPublic);
        object saved = Activator.CreateInstance(profile, "BGM", 42.5f, true);
        typeof(SaveGame).GetMethod("Save").MakeGenericMethod(profile).Invoke(null, new[] { "profile", saved });
        object loaded = typeof(SaveGame).GetMethod("Load", new[] { typeof(string) }).MakeGenericMethod(profile).Invoke(null, new object[] { "profile" });
        foreach (string p in new[] { "mixer_name", "mixer_volume", "mixer_mute" })
            Assert.Equal(profile.GetProperty(p).GetValue(saved), profile.GetProperty(p).GetValue(loaded));

        SaveGame.Save("palettes", new List<ColorPalette> { new ColorPalette(10, 20, 30), new ColorPalette(255, 0, 128) });
        List<ColorPalette> palettes = SaveGame.Load("palettes", new List<ColorPalette>());
        Assert.Equal(new[] { 10, 20, 30 }, new[] { palettes[0].red, palettes[0].green, palettes[0].blue });
        Assert.Equal(128, palettes[1].blue);

        SaveGame.Save("latest", new ColorPalette(1, 2, 3));
        Assert.Equal(2, SaveGame.Load("latest", new ColorPalette()).green);
        Assert.Null(SaveGame.Load<ColorPalette>("never saved"));
    }
}
