/*
 * Drives the scene that Scene.Build makes through the same commands a user types, checking what
 * each feature leaves in the controls, sources and saved files. The features are startup loading,
 * playback with its FX, tempo, swing, volume, clear, random mode, preset and row switching,
 * recording, and a timer's log. The inherited helpers click, set and step the player loop in
 * seconds of game time. State is read back from component fields, since nothing is mixed or heard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test for each job the scripts offer, from the scene as the start builds it.
/// </summary>
public class JobTests : SceneTest
{
    [Fact]
    public void SceneStartLoadsFirstPresetAndLocksPreviousAndRecord()
    {
        // Each of the six rows has three sources, all starting on the row's sample 0.
        for (int row = 0; row < 6; row++)
        {
            Assert.Equal(RowNames[row], Get<Text>($"Rows/Row{row}/name").text);
            Assert.False(Get<Button>($"Rows/Row{row}/Prev").interactable);
            for (int index = 0; index < 3; index++)
                Assert.Equal(RowNames[row] + "0", Source(row, index).clip.name);
        }
        Assert.Equal("Bass", Get<Text>("Presets/name").text);
        Assert.False(Get<Button>("Presets/Prev").interactable);
        Assert.False(Get<Button>("Record").interactable);
        Assert.Equal("BPM: 60", Get<Text>("BPM/HeaderText").text);
        Assert.Equal("Swing: 25%", Get<Text>("Swing/HeaderText").text);
        Assert.Equal("Volume: 50%", Get<Text>("Volume/HeaderText").text);
    }

    [Fact]
    public void PlayStepsColumnsPlaysRowsRunsFxAndStops()
    {
        // Rows 0 and 1 share column 0, and row 0 also plays column 1; row 2 stays off as the
        // control.
        Click("Grid/r0c0");
        Click("Grid/r1c0");
        Click("Grid/r0c1");
        Click("Play");
        Assert.Equal("Stop", Get<Image>("Play").sprite.name);
        Assert.True(Get<Button>("Record").interactable);

        // A single 0.02 s frame is enough for column 0 to fire.
        Step(0.02f);
        Assert.True(Source(0, 0).isPlaying);
        Assert.True(Source(1, 0).isPlaying);
        Assert.False(Source(2, 0).isPlaying);
        List<string> shown = new List<string>();
        Image fx = Get<Image>("Grid/r0c0/FX");
        // Collects each new sprite name until the FX image hides itself. The loop is capped at 100
        // frames, 2 s, so an animation that never ends fails the test instead of hanging it.
        for (int frame = 0; frame < 100 && fx.enabled; frame++, Step(0.02f))
        {
            if (shown.LastOrDefault() != fx.sprite.name)
                shown.Add(fx.sprite.name);
        }
        // All twelve frames must appear in order, none skipped.
        Assert.Equal(Enumerable.Range(0, 12).Select(i => "FX" + i), shown);
        Assert.False(fx.enabled);
        // Column 1 came while row 0's first source was still busy.
        Assert.True(Source(0, 1).isPlaying);

        // A second click stops play: the sprite returns to Play and Record locks again.
        Click("Play");
        Assert.Equal("Play", Get<Image>("Play").sprite.name);
        Assert.False(Get<Button>("Record").interactable);
        // Playing on, column 1 would sound again at about 2.4 s.
        Step(2);
        // All three sources are checked because a hit may land on any of them.
        Assert.False(Source(0, 0).isPlaying || Source(0, 1).isPlaying || Source(0, 2).isPlaying);
    }

    [Fact]
    public void TempoSetsBpmAndStepTime()
    {
        // With the slider at 0.5 the header must read 130 at once, without a frame.
        Run("set BPM/Slider 0.5");
        Assert.Equal("BPM: 130", Get<Text>("BPM/HeaderText").text);
        // 60 / 130 / 4 s times swing 1.25, then divided by it: 0.144 s and 0.092 s in 0.02 s steps.
        Assert.Equal(new[] { 8, 5, 8, 5, 8, 5, 8 }, StepIntervals());
    }

    [Fact]
    public void SwingAlternatesLongAndShortSteps()
    {
        Run("set BPM/Slider 0.5");
        // Swing at 0.5 reads 25% and at 1 reads 50%.
        Run("set Swing/Slider 1");
        Assert.Equal("Swing: 50%", Get<Text>("Swing/HeaderText").text);
        // 60 / 130 / 4 s times 1.5, then divided by 1.5: 0.173 s and 0.077 s.
        Assert.Equal(new[] { 9, 4, 9, 4, 9, 4, 9 }, StepIntervals());
    }

    [Fact]
    public void VolumeSetsAllSources()
    {
        // All 18 sources, six rows of three, must follow the volume slider.
        Run("set Volume/Slider 0.25");
        Assert.Equal("Volume: 25%", Get<Text>("Volume/HeaderText").text);
        for (int row = 0; row < 6; row++)
            for (int index = 0; index < 3; index++)
                Assert.Equal(0.25f, Source(row, index).volume);
    }

    [Fact]
    public void ClearTurnsAllCellsOff()
    {
        Click("Grid/r0c0");
        Click("Grid/r5c7");
        Click("Clear");
        Assert.DoesNotContain(true, Cells());
    }

    [Fact]
    public void RandomModeFlipsCellsWhilePlayingUntilSwitchedOff()
    {
        // Switching random on changes the sprite, but no cell flips before Play.
        Click("Random");
        Assert.Equal("RandomOn", Get<Image>("Random").sprite.name);
        Click("Play");
        // None of the cells is turned on in the first 2.9 s of play, and some are within the next
        // 60 s.
        Step(2.9f);
        Assert.DoesNotContain(true, Cells());
        Step(60);
        Assert.Contains(true, Cells());

        // Once random is off, the grid must stay frozen for 20 s while still playing.
        Click("Random");
        Assert.Equal("RandomOff", Get<Image>("Random").sprite.name);
        bool[] cells = Cells();
        Step(20);
        Assert.Equal(cells, Cells());
    }

    [Fact]
    public void PresetNextLoadsNextPresetOnEveryRow()
    {
        // A single preset Next names the preset Big Room and unlocks Prev on the preset and on
        // every row.
        Click("Presets/Next");
        Assert.Equal("Big Room", Get<Text>("Presets/name").text);
        Assert.True(Get<Button>("Presets/Prev").interactable);
        for (int row = 0; row < 6; row++)
        {
            Assert.Equal(RowNames[row] + "1", Source(row, 2).clip.name);
            Assert.True(Get<Button>($"Rows/Row{row}/Prev").interactable);
        }
    }

    [Fact]
    public void RowNextLoadsNextSampleOnThatRowAlone()
    {
        // Only row 2 moves, to Hat1; row 1 keeps Snare0 and its locked Prev.
        Click("Rows/Row2/Next");
        Assert.True(Get<Button>("Rows/Row2/Prev").interactable);
        Assert.Equal("Hat1", Source(2, 0).clip.name);
        Assert.Equal("Snare0", Source(1, 0).clip.name);
        Assert.False(Get<Button>("Rows/Row1/Prev").interactable);
    }

    [Fact]
    public void RecordWritesWavAndRegistersIt()
    {
        // Record is clickable only once Play has unlocked it.
        Click("Play");
        Click("Record");
        Text time = Get<Text>("Record/Time");
        Assert.Equal("00:00", time.text);
        Assert.True(time.enabled);
        Assert.Equal("Recording", Get<Image>("Record").sprite.name);
        // After 2.1 s the timer shows whole seconds as mm:ss, so 00:02.
        Step(2.1f);
        Assert.Equal("00:02", time.text);
        Click("Record");

        string folder = Path.Combine(DataPath, "Drum Machine Beats") + "/";
        string file = Directory.GetFiles(folder).Single();
        // The size checked next is the 44-byte header plus 105 frames of 0.02 s. Each frame holds
        // 882 stereo 16-bit sample frames of 4 bytes.
        Assert.Matches(@"^Record_\d\d-\d\d-\d\d_\d\d-\d\d-\d\d\.wav$", Path.GetFileName(file));
        // 2.1 s of silent stereo 16-bit blocks after the header.
        Assert.Equal(44 + 105 * 882 * 4, new FileInfo(file).Length);
        // The first recording takes slot 0 and sets the count to 1.
        Assert.Equal(Path.GetFileName(file), PlayerPrefs.GetString("SavedSampleName_0"));
        Assert.Equal(file, PlayerPrefs.GetString("SavedSamplePath_0"));
        Assert.Equal(1, PlayerPrefs.GetInt("SavedSampleNum"));
        // Stopping shows the panel with the save folder and fires the animator's Play trigger.
        Assert.True(Scene.Find("PathPanel").activeInHierarchy);
        Assert.Equal("Save path:\n" + folder, Get<Text>("PathPanel/Text").text);
        Assert.Equal("Play", Get<Animator>("Recorder/PathAnimator").LastTrigger);
        Assert.Equal("Record", Get<Image>("Record").sprite.name);
        Assert.False(time.enabled);
    }

    [Fact]
    public async Task NativeTimerLogsOneThenTwoSecondsApartUntilQuit()
    {
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        // Reads the whole captured log again on each call.
        string[] Lines() => log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // The first tick may come late while the test host warms up; the gaps after it may not.
            Stopwatch clock = Stopwatch.StartNew();
            List<double> times = new List<double>();
            // Waits for three lines or 7 s; with fewer lines, indexing times fails the test.
            while (times.Count < 3 && clock.Elapsed.TotalSeconds < 7)
            {
                await Task.Delay(10);
                if (Lines().Length > times.Count)
                    times.Add(clock.Elapsed.TotalSeconds);
            }
            Assert.InRange(times[1] - times[0], 1.8, 2.2);
            Assert.InRange(times[2] - times[1], 0.8, 1.2);
            PlayerLoop.Quit();
            // The 1.5 s wait lets any further tick show up. The final assertion allows only the
            // quit line after the three ticks.
            await Task.Delay(1500);
        }
        finally
        {
            // Restored in finally, so a failed assertion does not leave Console redirected for
            // later tests.
            Console.SetOut(console);
        }
        Assert.Equal(new[] { "NativeTimer.Interval = 1000", "NativeTimer.Interval = 2000", "NativeTimer.Interval = 1000", "quit" }, Lines());
    }
}
