/*
 * Stand-in for the Unity engine: the objects, messages, time, audio, resources and preferences
 * that the scripts use, and a player loop that a host drives. It mixes and renders nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            foreach (Type type in components.Prepend(typeof(Transform)))
            {
                Component component = (Component)Activator.CreateInstance(type);
                component.gameObject = this;
                _components.Add(component);
            }
            PlayerLoop.Objects.Add(this);
        }

        public Transform transform => (Transform)_components[0];

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        public void SetActive(bool value) => _active = value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                _parent?._children.Add(this);
            }
        }

        public Transform GetChild(int index) => _children[index];

        public Transform FindChild(string name) => _children.Find(child => child.name == name);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private readonly List<(string Method, float Time)> _invokes = new List<(string, float)>();
        private readonly List<IEnumerator> _coroutines = new List<IEnumerator>();

        public void Invoke(string methodName, float time) => _invokes.Add((methodName, Time.time + time));

        public void CancelInvoke(string methodName) => _invokes.RemoveAll(call => call.Method == methodName);

        // Runs the routine to its first yield at once; the player loop steps it once a frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                _coroutines.Add(routine);
        }

        public void StopAllCoroutines() => _coroutines.Clear();

        // An engine message: the method of that name, private ones included, if the script has it.
        internal void Send(string message, object[] args)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
        }

        internal void RunInvokes()
        {
            foreach (var call in _invokes.ToArray())
            {
                if (call.Time <= Time.time && _invokes.Remove(call))
                    Send(call.Method, null);
            }
        }

        /// <summary>
        /// Advances each routine one step per frame whatever it yielded, unlike Unity, which waits
        /// out a yielded WaitForSeconds or nested routine before resuming.
        /// </summary>
        internal void StepCoroutines()
        {
            foreach (IEnumerator routine in _coroutines.ToArray())
            {
                if (_coroutines.Contains(routine) && !routine.MoveNext())
                    _coroutines.Remove(routine);
            }
        }
    }

    /// <summary>
    /// The host's side of the engine: starts the objects, advances frames and quits.
    /// </summary>
    public static class PlayerLoop
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        private static double _time, _fixedTime;

        public static void Start()
        {
            Send("Awake");
            Send("Start");
        }

        public static void Frame(float deltaTime)
        {
            double end = _time + deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            while (_fixedTime + Time.fixedDeltaTime <= end)
            {
                _fixedTime += Time.fixedDeltaTime;
                Time.time = (float)_fixedTime;
                Send("FixedUpdate");
            }
            _time = end;
            Time.time = (float)end;
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in Behaviours())
                behaviour.RunInvokes();
            foreach (MonoBehaviour behaviour in Behaviours())
                behaviour.StepCoroutines();
            // One stereo block, silent as nothing is mixed.
            Send("OnAudioFilterRead", new float[(int)(deltaTime * AudioSettings.outputSampleRate) * 2], 2);
        }

        public static void Quit()
        {
            Send("OnApplicationQuit");
            Objects.Clear();
        }

        public static void Send(string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in Behaviours())
                behaviour.Send(message, args);
        }

        /// <summary>
        /// Every script on every registered object gets each message, inactive objects and disabled
        /// scripts included. Unity sends FixedUpdate and similar messages only to enabled scripts
        /// on active objects.
        /// </summary>
        private static MonoBehaviour[] Behaviours() => Objects.SelectMany(o => o.GetComponents<MonoBehaviour>()).ToArray();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 s here; Unity's default is the same, but Unity lets scripts set it.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        private float _end;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying => clip != null && Time.time < _end;

        /// <summary>
        /// Makes no sound: it only sets when isPlaying turns false. Calling it again restarts that
        /// span, as Unity's Play restarts the clip.
        /// </summary>
        public void Play()
        {
            if (clip != null)
                _end = Time.time + clip.length;
        }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => 44100;
    }

    public class Animator : Behaviour
    {
        public string LastTrigger { get; private set; }

        public void SetTrigger(string name) => LastTrigger = name;
    }

    public class Sprite : Object
    {
    }

    public static class Resources
    {
        // Reads Resources/<path>.wav beside the program; the length is the data size over the byte rate.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (!File.Exists(file))
                return null;
            byte[] wav = File.ReadAllBytes(file);
            float length = (float)BitConverter.ToInt32(wav, 40) / BitConverter.ToInt32(wav, 28);
            // Only an AudioClip comes back, so any other T gives null. Unity loads any asset type
            // from the build's Resources folders.
            return new AudioClip { name = Path.GetFileName(path), length = length } as T;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which frees assets nothing references any more.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "DrumMachine");
    }

    // Kept as key<TAB>value lines in a file in the persistent data path.
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Read() => !File.Exists(FilePath) ? new Dictionary<string, string>()
            : File.ReadAllLines(FilePath).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1]);

        public static bool HasKey(string key) => Read().ContainsKey(key);

        public static int GetInt(string key) => Read().TryGetValue(key, out string value) ? int.Parse(value) : 0;

        public static string GetString(string key) => Read().TryGetValue(key, out string value) ? value : "";

        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, prefs.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Random
    {
        public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }
}
