/*
 * Runs a six-row, eight-column step sequencer in which each grid Toggle marks whether a row's
 * sound fires on a given step. Start wires the UI and loads the first preset's clips into
 * SoundPlayer, whose static row sources must already exist by then. While playing, FixedUpdate
 * accumulates fixed time and calls Play once the current step's duration has passed. Play sounds
 * the lit rows of the current column, computes the next swing-adjusted duration and advances the
 * column. Preset and per-row sample buttons swap clips through Resources, and random mode edits
 * cells on a timer through Invoke.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class GridController : MonoBehaviour
{
    public Button PlayButton, RandomButton;
    public Button ClearButton, RecordButton;

    public Slider BPMSlider;
    public Slider SwingSlider;
    private Text _bpmText;
    private Text _swingText;

    public Transform Grid;
    public Transform ChangeSamplesOnRowButtonsGrid;
    public Transform ChangePresetButtonsParent;
    /// <summary>
    /// Indexed [row, direction]: child 0 of each row holder steps the sample back, child 1 steps it
    /// forward.
    /// </summary>
    private Button[,] _changeSampleOnRowButtons;
    private Text[] _rowSampleNames;

    /// <summary>
    /// Index 0 moves to the previous preset and index 1 to the next, matching the order of the
    /// parent's children.
    /// </summary>
    private Button[] _changePresetButtons = new Button[2];
    private Text _presetName;

    /// <summary>
    /// Indexed [column, row], so the first index is the step number that Play walks through.
    /// </summary>
    private Toggle[,] _gridCols;
    private FXAnimation[,] _gridButtonsAnimations;

    /// <summary>
    /// Per-row sample variant, kept within 0 to PRESET_NAMES.Length - 1 by disabling the step
    /// button at each end; SetPreset resets every row to the preset index.
    /// </summary>
    private int[] _soundNumsOnRows;
    private int _currentPreset;

    /// <summary>
    /// Column that the next Play call sounds; it wraps from COLS - 1 back to 0.
    /// </summary>
    private int _step = 0;

    private float _bpm = 60, _swing = 1.25f;
    /// <summary>
    /// Alternates on each step, so swing lengthens one step of each pair and shortens the next.
    /// </summary>
    private bool _swing_even = true;
    private bool _random = false;
    private bool _isPlaying = false;
    private float _playTimer = 0f;
    /// <summary>
    /// Duration of the step now waiting; it starts at 0, so the first tick after the first start
    /// plays at once.
    /// </summary>
    private float _stepTime;

    public static readonly int ROWS = 6, COLS = 8;
    private readonly float ONE_MINUTE = 60f;
    private readonly float MAX_SWING = 0.5f;
    private readonly int STEPS_PER_BIT = 4;
    private readonly int MIN_BPM = 60, MAX_BPM = 200;

    private readonly string SOUNDS_PREPATH = "Audio/";
    private readonly string[] SOUNDS_NAMES = { "Kick", "Snare", "Hat", "Clap", "Tom", "Bass" };
    private readonly string[] PRESET_NAMES = { "Bass", "Big Room", "Dirty", "Future", "Hard", "Hardcore", "Pop", "Rave" };

    /// <summary>
    /// Метод получения значения Bpm с ползунка с коррекцией диапазона
    /// </summary>
    /// <value>The bpm.</value>
    public float bpm
    {
        get { return _bpm; }
        // Maps the slider value linearly onto MIN_BPM..MAX_BPM: 0 gives 60, 0.5 gives 130, 1 gives
        // 200.
        set { _bpm = MIN_BPM + (value * (MAX_BPM - MIN_BPM)); }
    }

    /// <summary>
    /// Метод получения значения Swing с ползунка с коррекцией диапазона
    /// </summary>
    /// <value>The swing.</value>
    public float swing
    {
        get { return _swing; }
        // Stored as a step-length multiplier: 0 gives 1 (straight time), 1 gives 1.5.
        set { _swing = 1 + value * MAX_SWING; }
    }

    // для точного воспроизведения
    void FixedUpdate()
    {
        if (_isPlaying)
        {
            // The timer restarts from 0 after each step, so each step lasts at least _stepTime,
            // rounded up to whole fixed ticks.
            if ((_playTimer += Time.fixedDeltaTime) >= _stepTime)
            {
                Play();
                _playTimer = 0f;
            }
        }
    }

    void Start()
    {
        // Keeps the screen awake while the sequencer is open.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        _changeSampleOnRowButtons = new Button[ROWS, 2];
        _rowSampleNames = new Text[ROWS];
        _gridCols = new Toggle[COLS, ROWS];
        _gridButtonsAnimations = new FXAnimation[COLS, ROWS];
        _soundNumsOnRows = new int[ROWS];

        #region UI
        _bpmText = BPMSlider.transform.parent.FindChild("HeaderText").GetComponent<Text>();
        _swingText = SwingSlider.transform.parent.FindChild("HeaderText").GetComponent<Text>();

        _currentPreset = 0;
        _presetName = ChangePresetButtonsParent.FindChild("name").GetComponent<Text>();
        _presetName.text = PRESET_NAMES[_currentPreset];
        for (int i = 0; i < _changePresetButtons.Length; i++)
        {
            // i = 0 gives false (previous) and i = 1 gives true (next); the local copy gives each
            // lambda its own value.
            bool next = Convert.ToBoolean(i);
            _changePresetButtons[i] = ChangePresetButtonsParent.GetChild(i).GetComponent<Button>();
            _changePresetButtons[i].onClick.AddListener(() => { SetPreset(next); });
        }

        for (int i = 0; i < ROWS; i++)
        {
            _rowSampleNames[i] = ChangeSamplesOnRowButtonsGrid.GetChild(i).FindChild("name").GetComponent<Text>();
        }

        for (int y = 0; y < ROWS; y++)
        {
            for (int z = 0; z < 2; z++)
            {
                bool next = Convert.ToBoolean(z);
                // Copied so each listener keeps its own row; capturing y would see its value after
                // the loop ends.
                int row = y;
                _changeSampleOnRowButtons[y, z] = ChangeSamplesOnRowButtonsGrid.GetChild(y).GetChild(z).GetComponent<Button>();
                _changeSampleOnRowButtons[y, z].onClick.AddListener(() => { SetSampleOnRow(next, row); });
            }
        }

        for (int x = 0; x < COLS; x++)
        {
            for (int y = 0; y < ROWS; y++)
            {
                // Grid children are laid out row by row, so child 9 is column 1, row 1.
                _gridCols[x, y] = Grid.GetChild(y * COLS + x).GetComponent<Toggle>();
                // The second child of each toggle holds the FXAnimation that Play triggers when
                // that cell sounds.
                _gridButtonsAnimations[x, y] = _gridCols[x, y].transform.GetChild(1).GetComponent<FXAnimation>();
            }
        }
        #endregion

        for (int row = 0; row < ROWS; row++)
        {
            // Clip paths join folder, sound name and variant, for example "Audio/Kick0" for row 0
            // at preset 0.
            AudioClip clip = Resources.Load<AudioClip>(SOUNDS_PREPATH + SOUNDS_NAMES[row] + _currentPreset.ToString());
            SoundPlayer.SetClipOnRow(clip, row);
            _soundNumsOnRows[row] = _currentPreset;
            _rowSampleNames[row].text = SOUNDS_NAMES[row];
        }

        PlayButton.onClick.AddListener(() =>
        {
            ChangeState();
        });

        BPMSlider.onValueChanged.AddListener((value) =>
        {
            bpm = value;
            // The label truncates the mapped BPM to an integer; the new rate takes effect from the
            // next computed step.
            _bpmText.text = "BPM: " + (int)bpm;
        });

        SwingSlider.onValueChanged.AddListener((value) =>
        {
            swing = value;
            // Shows the extra length of the long step as a percent, for example swing 1.25
            // displays 25%.
            _swingText.text = "Swing: " + (int)((swing - 1) * 100) + "%";
        });

        ClearButton.onClick.AddListener(() =>
        {
            // Clears every cell; playback, if running, continues over the empty grid.
            foreach (Toggle col in _gridCols)
                col.isOn = false;
        });

        RandomButton.onClick.AddListener(() =>
        {
            SetRandomMode();
        });
    }

    private void ChangeState()
    {
        _isPlaying = !_isPlaying;

        // Stopping cancels coroutines, rewinds to column 0, switches recording off by invoking the
        // record button's click, and resets swing parity so the next run starts with a long step.
        if (!_isPlaying)
        {
            StopAllCoroutines();
            _step = 0;
            if (RecordButton.GetComponent<TwoStatesButton>().isOn)
                RecordButton.onClick.Invoke();
            _swing_even = true;
        }

        // Recording can only be toggled while playback runs.
        RecordButton.interactable = _isPlaying;
    }

    private void Play()
    {
        for (int row = 0; row < ROWS; row++)
        {
            if (_gridCols[_step, row].isOn)
            {
                SoundPlayer.PlayRow(row);
                _gridButtonsAnimations[_step, row].Play();
            }
        }

        // The computed time is the wait before the next Play; at 120 BPM and swing 1.25 the long
        // step is 60 / 120 * 1.25 / 4 = 0.15625 s and the short one 60 / 120 * 0.8 / 4 = 0.1 s, so
        // a pair takes 0.25625 s instead of 0.25 s.
        _stepTime = ONE_MINUTE / _bpm * (_swing_even ? _swing : 1 / _swing) / STEPS_PER_BIT;
        _swing_even = !_swing_even;

        if (_step < COLS - 1)
            _step++;
        else
            _step = 0;
    }

    /// <summary>
    /// The variant stays in range only because the button for the exhausted direction is disabled
    /// on reaching an end; the row's name label is not changed here.
    /// </summary>
    private void SetSampleOnRow(bool next, int row)
    {
        if (next == true)
        {
            if (++_soundNumsOnRows[row] == PRESET_NAMES.Length - 1)
                _changeSampleOnRowButtons[row, 1].interactable = false;
            _changeSampleOnRowButtons[row, 0].interactable = true;
        }
        else
        {
            if (--_soundNumsOnRows[row] == 0)
                _changeSampleOnRowButtons[row, 0].interactable = false;
            _changeSampleOnRowButtons[row, 1].interactable = true;
        }

        AudioClip clip = Resources.Load<AudioClip>(SOUNDS_PREPATH + SOUNDS_NAMES[row] + _soundNumsOnRows[row]);
        SoundPlayer.SetClipOnRow(clip, row);
    }

    /// <summary>
    /// Moves the preset index, resets every row to that variant and reloads all clips, discarding
    /// per-row choices; at the last preset the next buttons are disabled, at 0 the previous ones,
    /// and otherwise both directions are enabled on every row.
    /// </summary>
    private void SetPreset(bool next)
    {
        if (next == true)
        {
            if (++_currentPreset == PRESET_NAMES.Length - 1)
            {
                for (int i = 0; i < ROWS; i++)
                    _changeSampleOnRowButtons[i, 1].interactable = false;
                _changePresetButtons[1].interactable = false;
            }

            _changePresetButtons[0].interactable = true;
            for (int i = 0; i < ROWS; i++)
            {
                _changeSampleOnRowButtons[i, 0].interactable = true;
                _changeSampleOnRowButtons[i, 1].interactable = _currentPreset < PRESET_NAMES.Length - 1;
            }
        }
        else
        {
            if (--_currentPreset == 0)
            {
                for (int i = 0; i < ROWS; i++)
                    _changeSampleOnRowButtons[i, 0].interactable = false;
                _changePresetButtons[0].interactable = false;
            }

            for (int i = 0; i < ROWS; i++)
            {
                _changeSampleOnRowButtons[i, 1].interactable = true;
                _changeSampleOnRowButtons[i, 0].interactable = _currentPreset > 0;
            }
            _changePresetButtons[1].interactable = true;
        }

        _presetName.text = PRESET_NAMES[_currentPreset];

        for (int row = 0; row < ROWS; row++)
        {
            _soundNumsOnRows[row] = _currentPreset;
            AudioClip clip = Resources.Load<AudioClip>(SOUNDS_PREPATH + SOUNDS_NAMES[row] + _currentPreset);
            SoundPlayer.SetClipOnRow(clip, row);
        }
    }

    private void SetRandomMode()
    {
        _random = !_random;
        // The first edit comes after 3 to 9 whole seconds, since integer Range excludes its
        // maximum; UpdateGrid then reschedules itself every 5 seconds until this cancels it.
        if (_random)
            Invoke("UpdateGrid", UnityEngine.Random.Range(3,10));
        else
            CancelInvoke("UpdateGrid");
    }

    /// <summary>
    /// Makes 0 to 7 random edits, only while playing; each edit picks a random cell and, if its
    /// column already has at least three lit cells, first switches off the first three lit rows
    /// found from the top.
    /// </summary>
    private void UpdateGrid()
    {
        // Holds up to ROWS / 2 = 3 lit row indices of the chosen column.
        int[] rows = new int[ROWS / 2];
        int rowsChangedNum = 0;
        int colsChangedNum = UnityEngine.Random.Range(0, COLS);

        if (_isPlaying)
        {
            for (int i = 0; i < colsChangedNum; i++)
            {
                rowsChangedNum = 0;
                int row = UnityEngine.Random.Range(0, ROWS);
                int col = UnityEngine.Random.Range(0, COLS);

                for (int j = 0; j < ROWS; j++)
                {
                    if (_gridCols[col, j].isOn && rowsChangedNum < ROWS / 2)
                    {
                        rows[rowsChangedNum++] = j;
                    }
                }

                // Example: with rows 0, 2, 4 and 5 lit, rows 0, 2 and 4 are stored and cleared,
                // leaving row 5; if the random row was one of them, the toggle below turns it back
                // on.
                if (rowsChangedNum >= ROWS / 2)
                {
                    foreach (int j in rows)
                        _gridCols[col, j].isOn = false;
                }

                _gridCols[col, row].isOn = !_gridCols[col, row].isOn;
            }
        }

        // Rescheduled even while stopped, so random mode keeps running and resumes editing once
        // playback starts.
        if (_random)
            Invoke("UpdateGrid", 5);
    }
}
