/*
 * The host's part that a scene plays in the engine: it creates the objects with the fields the
 * inspector would set, and turns a user's typed commands into clicks and slider moves.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    public static void Build()
    {
        // Every object made here joins PlayerLoop.Objects in its constructor. Build must run
        // before PlayerLoop.Start, so that the scripts' Awake and Start messages find the fields
        // below already set.
        GameObject sequencer = new GameObject("Sequencer", typeof(GridController), typeof(SoundPlayer));
        GridController controller = sequencer.GetComponent<GridController>();
        // The first name is the sprite shown at start, and the second is the other state. A
        // playing sequencer shows Stop in the tests.
        controller.PlayButton = StateButton("Play", "Play", "Stop");
        controller.RandomButton = StateButton("Random", "RandomOff", "RandomOn");
        controller.ClearButton = Add("Clear", null, typeof(Button)).GetComponent<Button>();
        controller.RecordButton = StateButton("Record", "Record", "Recording");
        // Record starts locked, so Run answers that it is not interactable until something unlocks
        // it. The tests expect Play to do so.
        controller.RecordButton.interactable = false;
        // Parented to Record, the timer text has the path Record/Time and stays hidden until a
        // recording shows it.
        Add("Time", controller.RecordButton.transform, typeof(Text)).GetComponent<Text>().enabled = false;

        // Each slider's start value comes with the header text that matches it. In the tests,
        // setting the BPM slider to 0.5 makes the header read BPM: 130.
        controller.BPMSlider = HeaderSlider("BPM", 0f, "BPM: 60");
        controller.SwingSlider = HeaderSlider("Swing", 0.5f, "Swing: 25%");
        sequencer.GetComponent<SoundPlayer>().VolumeSlider = HeaderSlider("Volume", 0.5f, "Volume: 50%");

        // Cells row after row, each with its background and its hidden FX image.
        controller.Grid = Add("Grid", null).transform;
        // Names come from the flat index. With 8 columns, i = 13 gives row 13 / 8 = 1 and column
        // 13 % 8 = 5, so r1c5, which Find reaches as Grid/r1c5.
        for (int i = 0; i < GridController.ROWS * GridController.COLS; i++)
        {
            Transform cell = Add("r" + i / GridController.COLS + "c" + i % GridController.COLS, controller.Grid, typeof(Toggle)).transform;
            Add("Back", cell, typeof(Image));
            GameObject fx = Add("FX", cell, typeof(Image), typeof(FXAnimation));
            // The FX image stays hidden until its cell's column plays.
            fx.GetComponent<Image>().enabled = false;
            FXAnimation animation = fx.GetComponent<FXAnimation>();
            // The frame count is the length the FXAnimation array already has. Each slot gets a
            // sprite named FX0, FX1 and so on, so a shown frame can be told by its name.
            for (int frame = 0; frame < animation.frames.Length; frame++)
                animation.frames[frame] = new Sprite { name = "FX" + frame };
        }

        // Each row gets its own Prev/Next/name group, reached as Rows/Row<n>/Prev and so on.
        controller.ChangeSamplesOnRowButtonsGrid = Add("Rows", null).transform;
        for (int row = 0; row < GridController.ROWS; row++)
            ChangeButtons(Add("Row" + row, controller.ChangeSamplesOnRowButtonsGrid));
        // The preset group is a root object, so its paths are Presets/Prev, Presets/Next and
        // Presets/name.
        controller.ChangePresetButtonsParent = ChangeButtons(Add("Presets", null));

        GameObject recorder = new GameObject("Recorder", typeof(AudioListenerRecorder));
        Add("PathAnimator", recorder.transform, typeof(Animator));
        GameObject panel = Add("PathPanel", null);
        Add("Text", panel.transform, typeof(Text));
        // The panel starts inactive. Find still reaches it, but Run refuses its controls while it
        // or any parent is inactive.
        panel.SetActive(false);
        recorder.GetComponent<AudioListenerRecorder>().RecordButton = controller.RecordButton;
        recorder.GetComponent<AudioListenerRecorder>().ShowPathPanel = panel;

        // Nothing keeps a reference to this object; being in PlayerLoop.Objects is enough for it
        // to get messages.
        new GameObject("Timer", typeof(CoroutineTest));
    }

    /// <summary>
    /// A null parent leaves the object at the root, so its path is its bare name.
    /// </summary>
    private static GameObject Add(string name, Transform parent, params Type[] components)
    {
        GameObject gameObject = new GameObject(name, components);
        gameObject.transform.parent = parent;
        return gameObject;
    }

    private static Button StateButton(string name, string first, string second)
    {
        GameObject button = Add(name, null, typeof(Button), typeof(Image), typeof(TwoStatesButton));
        TwoStatesButton states = button.GetComponent<TwoStatesButton>();
        states.StateSprites = new[] { new Sprite { name = first }, new Sprite { name = second } };
        // The image starts on state 0, matching the first name.
        button.GetComponent<Image>().sprite = states.StateSprites[0];
        return button.GetComponent<Button>();
    }

    private static Slider HeaderSlider(string name, float value, string header)
    {
        Transform parent = Add(name, null).transform;
        Add("HeaderText", parent, typeof(Text)).GetComponent<Text>().text = header;
        Slider slider = Add("Slider", parent, typeof(Slider)).GetComponent<Slider>();
        // The slider starts at 0, so a value of 0 here raises no change event. Listeners that
        // scripts attach later do not hear this start value in any case.
        slider.value = value;
        return slider;
    }

    // Previous (at sample 0, so not interactable), next and the name text.
    private static Transform ChangeButtons(GameObject parent)
    {
        // Prev starts locked because every row and the preset start at index 0.
        Add("Prev", parent.transform, typeof(Button)).GetComponent<Button>().interactable = false;
        Add("Next", parent.transform, typeof(Button));
        Add("name", parent.transform, typeof(Text));
        return parent.transform;
    }

    /// <summary>
    /// Compares the full slash-joined path of each registered object, in creation order, and
    /// returns the first match or null. Of two objects with the same path, only the earlier is
    /// reachable.
    /// </summary>
    public static GameObject Find(string path) => PlayerLoop.Objects.Find(o => PathOf(o.transform) == path);

    private static string PathOf(Transform transform) =>
        transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;

    /// <summary>
    /// Runs one typed command: click PATH, set PATH VALUE or show. Returns what it prints.
    /// </summary>
    public static string Run(string line)
    {
        // Runs of spaces collapse. An empty line gives no words and no target, and so the
        // unknown-command reply.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 1 && words[0] == "show")
            return string.Concat(PlayerLoop.Objects.Select(Describe));

        GameObject target = words.Length > 1 ? Find(words[1]) : null;
        // Only controls deriving from Selectable can be driven. A path to any other object, or to
        // nothing, gives the unknown-command reply.
        Selectable control = target?.GetComponent<Selectable>();
        if (control == null)
            return "unknown command or control: " + line + "\n";
        // As the engine's input: inactive or not interactable controls take no clicks.
        if (!target.activeInHierarchy || !control.interactable)
            return words[1] + " is not interactable\n";

        // The verb must match the control: click on a Slider or set on a Button falls through to
        // the last reply. The slider clamps a set value, so set BPM/Slider 2 gives 1, and a value
        // equal to the current one notifies no listener.
        if (words[0] == "click" && control is Button button)
            button.onClick.Invoke();
        else if (words[0] == "click" && control is Toggle toggle)
            toggle.isOn = !toggle.isOn;
        else if (words[0] == "set" && words.Length == 3 && control is Slider slider
            && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            slider.value = value;
        else
            return "unknown command: " + line + "\n";
        // An empty reply makes Main print nothing for a command that worked.
        return "";
    }

    private static string Describe(GameObject gameObject)
    {
        // Components described as null, such as the Transform and the scripts, drop out. The Play
        // button, for example, gives "Play: interactable True; sprite Play enabled True".
        string parts = string.Join("; ", gameObject.GetComponents<Component>().Select(Describe).Where(part => part != null));
        return PathOf(gameObject.transform) + (gameObject.activeInHierarchy ? "" : " (inactive)") + ": " + parts + "\n";
    }

    /// <summary>
    /// Cases are tried in order, so Toggle and Slider must stay ahead of Selectable, which catches
    /// Button. Newlines in text are escaped to keep one line per object.
    /// </summary>
    private static string Describe(Component component) => component switch
    {
        Text text => $"text \"{text.text?.Replace("\n", "\\n")}\" enabled {text.enabled}",
        Image image => $"sprite {image.sprite?.name} enabled {image.enabled}",
        Toggle toggle => $"isOn {toggle.isOn} interactable {toggle.interactable}",
        Slider slider => $"value {slider.value.ToString(CultureInfo.InvariantCulture)} interactable {slider.interactable}",
        Selectable control => $"interactable {control.interactable}",
        AudioSource source => $"clip {source.clip?.name} volume {source.volume.ToString(CultureInfo.InvariantCulture)} playing {source.isPlaying}",
        Animator animator => $"trigger {animator.LastTrigger}",
        _ => null
    };
}
