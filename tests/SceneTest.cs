using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene on a persistent data path of its own and quits it afterwards.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    protected static readonly string[] RowNames = { "Kick", "Snare", "Hat", "Clap", "Tom", "Bass" };

    protected SceneTest()
    {
        Application.persistentDataPath = DataPath;
        Scene.Build();
        PlayerLoop.Start();
    }

    public void Dispose()
    {
        PlayerLoop.Quit();
        if (Directory.Exists(DataPath))
            Directory.Delete(DataPath, true);
    }

    protected static T Get<T>(string path) => Scene.Find(path).GetComponent<T>();

    // A typed command that the scene takes without a word.
    protected static void Run(string command) => Assert.Equal("", Scene.Run(command));

    protected static void Click(string path) => Run("click " + path);

    // Frames of one fixed step each.
    protected static void Step(float seconds)
    {
        for (int frame = 0; frame < Math.Round(seconds / Time.fixedDeltaTime); frame++)
            PlayerLoop.Frame(Time.fixedDeltaTime);
    }

    protected static AudioSource Source(int row, int index) => Get<AudioSource>($"Row_{row}Source_#{index}");

    // Row after row, as the grid holds them.
    protected static Toggle[] Toggles() => Enumerable.Range(0, 48).Select(i => Get<Toggle>($"Grid/r{i / 8}c{i % 8}")).ToArray();

    protected static bool[] Cells() => Toggles().Select(toggle => toggle.isOn).ToArray();

    /// <summary>
    /// Turns on row 0, plays, and counts the fixed steps between the columns of the first pass.
    /// </summary>
    protected static int[] StepIntervals()
    {
        for (int col = 0; col < 8; col++)
            Click("Grid/r0c" + col);
        Click("Play");
        List<int> hits = new List<int>();
        for (int frame = 0; hits.Count < 8; frame++)
        {
            PlayerLoop.Frame(Time.fixedDeltaTime);
            if (Get<Image>($"Grid/r0c{hits.Count}/FX").enabled)
                hits.Add(frame);
        }
        return hits.Zip(hits.Skip(1), (first, second) => second - first).ToArray();
    }

    // Plays, records while one audio block passes, stops recording and returns the file.
    protected string Record(params float[] block)
    {
        Click("Play");
        Click("Record");
        PlayerLoop.Send("OnAudioFilterRead", block, 2);
        Click("Record");
        return Directory.GetFiles(Path.Combine(DataPath, "Drum Machine Beats")).Single();
    }
}
