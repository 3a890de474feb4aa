// Stand-in for Unity's player loop and its static services (scenes, time, input, screen, log,
// resources). PlayerLoop is the stand-in's own door for the host program that plays Unity's part:
// it registers scene and prefab builders, feeds the pointer and runs frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> _roots = new List<GameObject>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> _prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private static List<GameObject> _looseRoots;
        private static bool _building;
        internal static string _pendingScene;

        public static string SceneName { get; private set; }

        public static bool Quitting { get; internal set; }

        public static void RegisterScene(string name, Action build) => _sceneBuilders[name] = build;

        public static void RegisterPrefab(string path, Func<GameObject> build) => _prefabBuilders[path] = build;

        public static IEnumerable<GameObject> Roots => _roots.ToArray();

        public static void SetPointer(float x, float y, bool down)
        {
            Input.mousePosition = new Vector3(x, y, 0);
            Input._button0 = down;
        }

        /// <summary>
        /// One frame: Start where due, Update, one step of each coroutine, then a pending scene load.
        /// </summary>
        public static void Frame()
        {
            // Only Awake, Start, Update and OnDestroy are ever called here; Unity's LateUpdate,
            // FixedUpdate, OnEnable and OnDisable never run.
            Behaviour[] live = ActiveObjects().SelectMany(o => o._components).OfType<Behaviour>().ToArray();
            foreach (Behaviour behaviour in live.Where(b => !b._started && b._awoken))
            {
                if (IsLive(behaviour))
                {
                    behaviour._started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (Behaviour behaviour in live.Where(b => b._started))
            {
                if (IsLive(behaviour))
                {
                    Call(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                // Only an unfinished AsyncOperation holds a coroutine back; any other yielded
                // value, Unity's wait instructions such as WaitForSeconds included, resumes it on
                // the next frame.
                bool waiting = coroutine._routine.Current is AsyncOperation operation && !operation.isDone;
                if (!coroutine._owner.gameObject.activeInHierarchy || (!waiting && !Step(coroutine)))
                {
                    _coroutines.Remove(coroutine);
                }
            }
            if (_pendingScene != null)
            {
                string scene = _pendingScene;
                _pendingScene = null;
                UnloadScene();
                if (!_sceneBuilders.TryGetValue(scene, out Action build))
                {
                    throw new ArgumentException($"Scene '{scene}' is not registered.");
                }
                SceneName = scene;
                _building = true;
                try
                {
                    build();
                }
                finally
                {
                    _building = false;
                }
                foreach (GameObject root in _roots.ToArray())
                {
                    AwakeTree(root);
                }
            }
        }

        /// <summary>
        /// Destroys every object of the current scene, as Unity does on a scene change or on quitting.
        /// </summary>
        public static void UnloadScene()
        {
            foreach (GameObject root in _roots.ToArray())
            {
                DestroyTree(root);
            }
            _roots.Clear();
            _coroutines.Clear();
        }

        internal static bool IsLive(Behaviour behaviour) => behaviour.enabled && !behaviour._destroyed && behaviour.gameObject.activeInHierarchy;

        internal static IEnumerable<GameObject> ActiveObjects()
        {
            var stack = new Stack<Transform>(_roots.Select(r => r.transform).Reverse());
            while (stack.Count > 0)
            {
                Transform current = stack.Pop();
                if (current.gameObject.activeSelf)
                {
                    yield return current.gameObject;
                    for (int i = current._children.Count - 1; i >= 0; i--)
                    {
                        stack.Push(current._children[i]);
                    }
                }
            }
        }

        internal static void AddRoot(GameObject gameObject) => (_looseRoots ?? _roots).Add(gameObject);

        internal static GameObject BuildPrefab(string path)
        {
            if (path == null || !_prefabBuilders.TryGetValue(path, out Func<GameObject> build))
            {
                throw new NotSupportedException("The stand-in instantiates registered prefabs only.");
            }
            _looseRoots = new List<GameObject>();
            bool building = _building;
            _building = true;
            try
            {
                GameObject prefab = build();
                prefab._prefabPath = path;
                return prefab;
            }
            finally
            {
                _building = building;
                _looseRoots = null;
            }
        }

        internal static GameObject LoadPrefab(string path)
        {
            if (!_prefabs.TryGetValue(path, out GameObject prefab) && _prefabBuilders.ContainsKey(path))
            {
                prefab = _prefabs[path] = BuildPrefab(path);
            }
            return prefab;
        }

        internal static void AwakeTree(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in gameObject._components.ToArray())
            {
                Awake(component);
            }
            foreach (Transform child in gameObject.transform._children.ToArray())
            {
                AwakeTree(child.gameObject);
            }
        }

        internal static void Awake(Component component)
        {
            if (!_building && !component._awoken)
            {
                component._awoken = true;
                Call(component, "Awake");
            }
        }

        internal static void DestroyTree(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform._children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component component in gameObject._components.ToArray())
            {
                DestroyComponent(component);
            }
            gameObject._destroyed = true;
            gameObject.transform._destroyed = true;
        }

        internal static void DestroyComponent(Component component)
        {
            if (component._awoken && !component._destroyed)
            {
                Call(component, "OnDestroy");
            }
            component._destroyed = true;
            _coroutines.RemoveAll(c => c._owner == (object)component);
        }

        /// <returns>false once the routine has ended or thrown.</returns>
        internal static bool Step(Coroutine coroutine)
        {
            try
            {
                return coroutine._routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Calls a life-cycle method, private ones included, found up the class chain; an exception
        /// is logged and play goes on.
        /// </summary>
        private static void Call(Component component, string method)
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    try
                    {
                        info.Invoke(component, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    return;
                }
            }
        }
    }

    public class AsyncOperation
    {
        public bool isDone { get; protected set; }
    }

    public static class Application
    {
        /// <summary>
        /// Only raises Quitting for the host to act on, where Unity ends the player; the scene is
        /// not unloaded here.
        /// </summary>
        public static void Quit() => PlayerLoop.Quitting = true;
    }

    public static class Time
    {
        /// <summary>
        /// Wall-clock seconds since PlayerLoop's stopwatch started, read afresh at each call;
        /// Unity's Time.time stays fixed through a frame and follows timeScale.
        /// </summary>
        public static float time => (float)PlayerLoop._clock.Elapsed.TotalSeconds;
    }

    public static class Input
    {
        internal static bool _button0;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only the left button is tracked; any other button reads as not held.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && _button0;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 whatever the window, where Unity reports the real screen or window
        /// size.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }

    public static class Debug
    {
        private static readonly object _lock = new object();

        public static void Log(object message) => Write(message);

        public static void LogWarning(object message) => Write("Warning: " + message);

        public static void LogException(Exception exception) => Write(exception);

        /// <summary>
        /// Writes to standard output only, under a lock so lines from background threads don't
        /// interleave; Unity's log also reaches its console and log file.
        /// </summary>
        private static void Write(object message)
        {
            lock (_lock)
            {
                Console.WriteLine(message);
                Console.Out.Flush();
            }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// A sprite from Resources/PATH.png beside the program, or a registered prefab; else null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Sprite))
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path + ".png");
                return File.Exists(file) ? (T)(Object)new Sprite { name = Path.GetFileName(path) } : null;
            }
            GameObject prefab = PlayerLoop.LoadPrefab(path);
            return prefab == null ? null : typeof(T) == typeof(GameObject) ? (T)(Object)prefab : prefab.GetComponent<T>();
        }
    }

    namespace SceneManagement
    {
        public static class SceneManager
        {
            /// <summary>
            /// Loads at the end of the frame, as Unity does.
            /// </summary>
            public static void LoadScene(string sceneName) => PlayerLoop._pendingScene = sceneName;
        }
    }
}
