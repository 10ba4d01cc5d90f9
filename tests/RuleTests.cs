/*
 * Probes the edges behind the sequencer's features in the scene that Scene.Build makes. It covers
 * where playback resumes after a stop, voice reuse when all of a row's sources are busy, the lower
 * and upper sample bounds on presets and rows, and random mode's limits. It also covers refused
 * and repeated recording stops, the exact WAV bytes, and the choice of a free slot for a saved
 * recording. Each test sets its case up through typed commands and helper clicks, then steps time
 * in seconds.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests : SceneTest
{
    [Fact]
    public void StopReturnsToColumnZero()
    {
        Image[] fx = Enumerable.Range(0, 8).Select(col => Get<Image>($"Grid/r0c{col}/FX")).ToArray();
        // All eight row-0 cells are on, so each column's FX shows when that column plays.
        for (int col = 0; col < 8; col++)
            Click("Grid/r0c" + col);
        Click("Play");
        // Steps of 0.3125 s and 0.2 s: columns 0 to 2 have played.
        Step(0.6f);
        Assert.True(fx[2].enabled);
        Assert.False(fx[3].enabled);
        // Stopping, then waiting 1 s, must not keep the column position.
        Click("Play");
        Step(1);

        // After restarting, it waits up to 50 frames for the first FX. Only column 0 may light,
        // not column 3 where play had reached.
        Click("Play");
        for (int frame = 0; frame < 50 && !fx.Any(image => image.enabled); frame++)
            Step(0.02f);
        Assert.Equal(new[] { true, false, false, false, false, false, false, false }, fx.Select(image => image.enabled));
    }

    [Fact]
    public void RowWithAllSourcesBusyRestartsTheFirst()
    {
        Run("set BPM/Slider 1");
        Run("set Swing/Slider 0");
        for (int col = 0; col < 4; col++)
            Click("Grid/r0c" + col);
        Click("Play");
        // Hits every 0.08 s; the fourth finds all three 0.5 s sources busy.
        Step(0.26f);
        // Hits land at 0, 0.08 and 0.16 s, so by 0.26 s the third source is busy.
        Assert.True(Source(0, 2).isPlaying);
        // At 0.56 s the first source's own 0.5 s clip would have ended at 0.5 s. It still plays
        // only because the fourth hit, at 0.24 s, restarted it; the loop of eight columns does not
        // return to column 0 before 0.64 s.
        Step(0.3f);
        Assert.True(Source(0, 0).isPlaying);
    }

    [Fact]
    public void PresetBoundsLockPreviousAtZeroAndNextAtSeven()
    {
        // Seven Next clicks from 0 reach index 7, Rave. Every row's Next locks too, and row 5 sits
        // on Bass7.
        for (int i = 0; i < 7; i++)
            Click("Presets/Next");
        Assert.Equal("Rave", Get<Text>("Presets/name").text);
        // Scene.Run refuses the click instead of wrapping past 7.
        Assert.Equal("Presets/Next is not interactable\n", Scene.Run("click Presets/Next"));
        Assert.All(Enumerable.Range(0, 6), row => Assert.False(Get<Button>($"Rows/Row{row}/Next").interactable));
        Assert.Equal("Bass7", Source(5, 1).clip.name);

        for (int i = 0; i < 7; i++)
            Click("Presets/Prev");
        Assert.Equal("Bass", Get<Text>("Presets/name").text);
        Assert.False(Get<Button>("Presets/Prev").interactable);
        Assert.All(Enumerable.Range(0, 6), row => Assert.False(Get<Button>($"Rows/Row{row}/Prev").interactable));
        Assert.All(Enumerable.Range(0, 6), row => Assert.True(Get<Button>($"Rows/Row{row}/Next").interactable));

        // A preset moves every row, so a bound that a row reached alone no longer holds.
        Click("Presets/Next");
        Click("Presets/Next");
        // Row 4 goes from 2 back to 0 on its own. The preset Prev then puts every row on 1, so row
        // 4's Prev unlocks.
        Click("Rows/Row4/Prev");
        Click("Rows/Row4/Prev");
        Click("Presets/Prev");
        Assert.True(Get<Button>("Rows/Row4/Prev").interactable);
        // Six Next clicks take row 4 from 1 to 7. The preset Next then resets it to 2, unlocking
        // Next again.
        for (int i = 0; i < 6; i++)
            Click("Rows/Row4/Next");
        Click("Presets/Next");
        Assert.True(Get<Button>("Rows/Row4/Next").interactable);
    }

    [Fact]
    public void RowBoundsLockPreviousAtZeroAndNextAtSeven()
    {
        for (int i = 0; i < 7; i++)
            Click("Rows/Row4/Next");
        Assert.Equal("Tom7", Source(4, 0).clip.name);
        Assert.Equal("Rows/Row4/Next is not interactable\n", Scene.Run("click Rows/Row4/Next"));
        // Other rows keep their own bounds.
        Assert.True(Get<Button>("Rows/Row3/Next").interactable);

        for (int i = 0; i < 7; i++)
            Click("Rows/Row4/Prev");
        Assert.Equal("Tom0", Source(4, 0).clip.name);
        Assert.False(Get<Button>("Rows/Row4/Prev").interactable);
        Assert.True(Get<Button>("Rows/Row4/Next").interactable);
    }

    [Fact]
    public void RandomModeChangesNothingWhileStoppedAndClearsFullColumns()
    {
        // i / 8 gives rows 0 to 2 and i % 8 every column, so 24 cells, three in each column.
        for (int i = 0; i < 24; i++)
            Click($"Grid/r{i / 8}c{i % 8}");
        bool[] start = Cells();
        Click("Random");
        // Random mode alone, without Play, changes nothing over 20 s.
        Step(20);
        Assert.Equal(start, Cells());

        // Every column starts with three cells on: none may ever hold four.
        Click("Play");
        Toggle[] toggles = Toggles();
        // 3000 frames of 0.02 s make 60 s of play, checked frame by frame.
        for (int frame = 0; frame < 3000; frame++)
        {
            Step(0.02f);
            for (int col = 0; col < 8; col++)
                Assert.True(Enumerable.Range(0, 6).Count(row => toggles[row * 8 + col].isOn) <= 3);
        }
        Assert.NotEqual(start, Cells());
    }

    [Fact]
    public void RecordIsRefusedWhileStoppedEndsWithPlayAndStopsOnce()
    {
        // Before Play the click is refused, and no data folder is created.
        Assert.Equal("Record is not interactable\n", Scene.Run("click Record"));
        Assert.False(Directory.Exists(DataPath));

        Click("Play");
        Click("Record");
        Step(0.5f);
        // Stopping play ends an open recording and registers it once.
        Click("Play");
        Assert.Equal("Record", Get<Image>("Record").sprite.name);
        Assert.False(Get<Text>("Record/Time").enabled);
        Assert.Equal(1, PlayerPrefs.GetInt("SavedSampleNum"));

        // A further stop must register nothing new.
        Scene.Find("Recorder").GetComponent<AudioListenerRecorder>().StopRecording();
        Assert.Equal(1, PlayerPrefs.GetInt("SavedSampleNum"));
        Assert.False(PlayerPrefs.HasKey("SavedSampleName_1"));
    }

    [Fact]
    public void WavHeaderAndSamples()
    {
        byte[] wav = File.ReadAllBytes(Record(0.5f, 1.2f, -0.5f, -1.2f));

        // 52 bytes are the 44-byte header plus four 2-byte samples. The RIFF size 44 is the file
        // length less 8, and the byte rate 176400 is 44100 × 2 channels × 2 bytes.
        Assert.Equal(52, wav.Length);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal(44, BitConverter.ToInt32(wav, 4));
        Assert.Equal("WAVEfmt ", System.Text.Encoding.ASCII.GetString(wav, 8, 8));
        Assert.Equal(16, BitConverter.ToInt32(wav, 16));
        Assert.Equal(1, BitConverter.ToInt16(wav, 20));
        Assert.Equal(2, BitConverter.ToInt16(wav, 22));
        Assert.Equal(44100, BitConverter.ToInt32(wav, 24));
        Assert.Equal(176400, BitConverter.ToInt32(wav, 28));
        Assert.Equal(4, BitConverter.ToInt16(wav, 32));
        Assert.Equal(16, BitConverter.ToInt16(wav, 34));
        Assert.Equal("data", System.Text.Encoding.ASCII.GetString(wav, 36, 4));
        Assert.Equal(8, BitConverter.ToInt32(wav, 40));
        // Clamped to 0.95, scaled by 32767 and truncated.
        Assert.Equal(new short[] { 16383, 31128, -16383, -31128 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToInt16(wav, 44 + i * 2)));
    }

    [Fact]
    public void RegistrationTakesFirstFreeSlot()
    {
        PlayerPrefs.SetString("SavedSampleName_0", "first.wav");
        PlayerPrefs.SetString("SavedSampleName_2", "third.wav");
        // Slots 0 and 2 are taken, and the count says two.
        PlayerPrefs.SetInt("SavedSampleNum", 2);

        string file = Record();

        // The new recording fills the gap at slot 1, the count rises to 3, and the other slots
        // stay as they were.
        Assert.Equal(Path.GetFileName(file), PlayerPrefs.GetString("SavedSampleName_1"));
        Assert.Equal(file, PlayerPrefs.GetString("SavedSamplePath_1"));
        Assert.Equal(3, PlayerPrefs.GetInt("SavedSampleNum"));
        Assert.Equal("first.wav", PlayerPrefs.GetString("SavedSampleName_0"));
        Assert.Equal("third.wav", PlayerPrefs.GetString("SavedSampleName_2"));
        Assert.False(PlayerPrefs.HasKey("SavedSampleName_3"));
    }
}
