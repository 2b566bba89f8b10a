// Stand-in for UnityEngine.SceneManagement. Scenes are not files here: loading a scene destroys
// what is not kept (DontDestroyOnLoad), runs the builder that the host registered under that name
// (StandIn.Host.RegisterScene), sends Awake and OnEnable to what it built and raises sceneLoaded.
// As in the engine, a load asked for during a frame happens at the start of the next one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        private readonly int _handle;

        internal Scene(int handle) { _handle = handle; }

        public string name { get { return SceneManager.NameOf(_handle); } }
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;

        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private static readonly List<(string name, AsyncOperation operation)> _pending = new List<(string, AsyncOperation)>();
        private static int _nextHandle;

        internal static int ActiveHandle { get; private set; }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            Engine.Resetting += Reset;
            Reset();
        }

        private static void Reset()
        {
            _names.Clear();
            _pending.Clear();
            sceneLoaded = null;
            ActiveHandle = ++_nextHandle;
            _names[ActiveHandle] = "";
        }

        internal static string NameOf(int handle) { return _names.TryGetValue(handle, out var n) ? n : null; }

        public static Scene GetActiveScene() { return new Scene(ActiveHandle); }

        public static void LoadScene(string sceneName)
        {
            if (!Known(sceneName)) return;
            _pending.Add((sceneName, new AsyncOperation()));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Known(sceneName)) return null;
            var operation = new AsyncOperation();
            _pending.Add((sceneName, operation));
            return operation;
        }

        private static bool Known(string sceneName)
        {
            if (StandIn.Host.SceneNames.Contains(sceneName)) return true;
            Debug.LogError("LoadScene: the host registered no scene named '" + sceneName + "'.");
            return false;
        }

        /// <summary>Carries out the loads asked for since the last frame.</summary>
        internal static void ProcessPending()
        {
            while (_pending.Count > 0)
            {
                var (name, operation) = _pending[0];
                _pending.RemoveAt(0);
                Load(name);
                operation.Complete();
            }
        }

        private static void Load(string sceneName)
        {
            var old = ActiveHandle;
            foreach (var go in Engine.GameObjects.Where(g => g.transform.parentInternal == null && g.sceneHandle == old).ToList())
                Engine.DestroyImmediate(go);
            Engine.FlushDestroyQueue();
            _names.Remove(old);
            ActiveHandle = ++_nextHandle;
            _names[ActiveHandle] = sceneName;
            Engine.Deferred(StandIn.Host.SceneBuilder(sceneName));
            sceneLoaded?.Invoke(new Scene(ActiveHandle), LoadSceneMode.Single);
        }
    }
}
