// The host's side of the engine stand-in: what the Unity player and the editor's scenes would do,
// for the example program and the tests. It steps the simulated frame loop, registers scenes and
// resources, builds prefabs, holds the device settings and the simulated input, and keeps the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace StandIn
{
    public static class Host
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, UnityEngine.Object> _resources = new Dictionary<string, UnityEngine.Object>();
        private static readonly List<string> _log = new List<string>();
        private static readonly object _ioLock = new object();
        private static int _pendingIO;
        private static string _dataFolder;

        public static bool EchoLog { get; set; } = true;

        // Device settings.
        public static bool InternetReachable { get; set; } = true;

        /// <summary>The project's layer names by index (32 layers, unnamed); tests name theirs.</summary>
        public static string[] LayerNames { get; private set; } = new string[32];
        public static int ScreenWidth { get; set; } = 1280;
        public static int ScreenHeight { get; set; } = 800;
        public static string BundleIdentifier { get; } = "com.example.kidsgame";
        public static string ProductName { get; } = "KidsGame";

        /// <summary>Where WWW sends the scripts' requests: the STANDIN_SERVER_URL environment variable.</summary>
        public static string ServerUrl { get { return Environment.GetEnvironmentVariable("STANDIN_SERVER_URL"); } }

        public static List<string> OpenedUrls { get; } = new List<string>();

        public static bool QuitRequested { get; internal set; }

        public static InputState InputState { get; private set; } = new InputState();

        /// <summary>The folder behind PlayerPrefs, persistentDataPath and temporaryCachePath.</summary>
        public static string DataFolder
        {
            get
            {
                if (_dataFolder == null) DataFolder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
                return _dataFolder;
            }
            set
            {
                _dataFolder = value;
                Directory.CreateDirectory(value);
                PlayerPrefs.Forget();
            }
        }

        /// <summary>Forgets every object, scene, resource and setting; a new data folder unless one is given.</summary>
        public static void Reset(string dataFolder = null)
        {
            Engine.Reset();
            _scenes.Clear();
            _resources.Clear();
            _log.Clear();
            FrameEnded = null;
            OpenedUrls.Clear();
            QuitRequested = false;
            InputState = new InputState();
            UnityEngine.Input.Reset();
            InternetReachable = true;
            ScreenWidth = 1280;
            ScreenHeight = 800;
            LayerNames = new string[32];
            UnityEngine.Random.InitState(12345);
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        }

        public static void RegisterScene(string name, Action build) { _scenes[name] = build; }

        public static List<string> SceneNames { get { return _scenes.Keys.ToList(); } }

        internal static Action SceneBuilder(string name) { return _scenes[name]; }

        public static void RegisterResource(string path, UnityEngine.Object asset) { _resources[path] = asset; }

        internal static UnityEngine.Object Resource(string path) { return _resources.TryGetValue(path, out var r) ? r : null; }

        /// <summary>Builds a prefab asset: its objects get no messages until it is instantiated.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            bool was = Engine.BuildingAssets;
            Engine.BuildingAssets = true;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally
            {
                Engine.BuildingAssets = was;
            }
        }

        /// <summary>Builds objects the way a scene holds them: Awake and OnEnable come once all is set.</summary>
        public static void Build(Action build) { Engine.Deferred(build); }

        /// <summary>Raised after each frame, for a host that watches what the game does.</summary>
        public static event Action FrameEnded;

        /// <summary>Runs frames of the player loop.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                WaitForIO();
                Engine.Step(Engine.FrameLength);
                FrameEnded?.Invoke();
            }
        }

        /// <summary>Runs frames for this much simulated (unscaled) time.</summary>
        public static void Run(float seconds)
        {
            float end = Engine.UnscaledTime + seconds - Engine.FrameLength / 2f;
            while (Engine.UnscaledTime < end) Step();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within the time given.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 120f)
        {
            float end = Engine.UnscaledTime + maxSeconds;
            while (!condition())
            {
                if (Engine.UnscaledTime >= end) return false;
                Step();
            }
            return true;
        }

        /// <summary>The triggers an Animator was given, in order (its controller is art, not shipped).</summary>
        public static IReadOnlyList<string> Triggers(Animator animator) { return animator.Triggers; }

        /// <summary>Sends OnApplicationPause to the running scripts, as the device does.</summary>
        public static void Pause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }

        // Real network and file work (WWW) is the one thing that takes wall-clock time: while any
        // is under way, a frame waits for it up to the frame's length, so that the simulated clock
        // does not run ahead of a reply.
        internal static void BeginIO() { Interlocked.Increment(ref _pendingIO); }

        internal static void EndIO()
        {
            Interlocked.Decrement(ref _pendingIO);
            lock (_ioLock) Monitor.PulseAll(_ioLock);
        }

        private static void WaitForIO()
        {
            if (Volatile.Read(ref _pendingIO) == 0) return;
            lock (_ioLock) Monitor.Wait(_ioLock, TimeSpan.FromSeconds(Engine.FrameLength));
        }

        public static IReadOnlyList<string> Log { get { return _log; } }

        public static IEnumerable<string> Errors { get { return _log.Where(l => l.StartsWith("Error: ") || l.StartsWith("Exception: ")); } }

        internal static void Record(string text)
        {
            _log.Add(text);
            if (EchoLog) Console.WriteLine(text);
        }

        // Simulated input, taken by the engine at the start of each frame.
        public static Vector2 MousePosition { get { return InputState.MousePosition; } set { InputState.MousePosition = value; } }

        public static void MouseButton(int button, bool pressed) { InputState.Buttons[button] = pressed; }

        /// <summary>Presses and lets go of a mouse button within one frame.</summary>
        public static void Click(int button = 0) { InputState.Clicks[button] = true; }

        /// <summary>A key pressed for one frame.</summary>
        public static void Tap(KeyCode key) { InputState.Taps.Add(key); }

        public static void Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            var existing = InputState.Touches.FindIndex(t => t.fingerId == fingerId);
            var touch = new UnityEngine.Touch { fingerId = fingerId, position = position, phase = phase };
            if (existing >= 0) InputState.Touches[existing] = touch;
            else InputState.Touches.Add(touch);
        }
    }

    public class InputState
    {
        public Vector2 MousePosition;
        public readonly bool[] Buttons = new bool[3];
        public readonly bool[] Clicks = new bool[3];
        public readonly HashSet<KeyCode> Taps = new HashSet<KeyCode>();
        public readonly List<UnityEngine.Touch> Touches = new List<UnityEngine.Touch>();
    }
}
