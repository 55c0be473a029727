// The host side of the engine stand-in: the frame loop, scene switching, message dispatch and the settings the player drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        class Timer
        {
            public double due;
            public bool scaled;
            public int frame;
            public Action action;
        }

        static string dataFolder;
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<Timer> timers = new List<Timer>();
        static int suspended;
        internal static int frame;
        internal static string activeScene, pendingScene;

        public static event Action<float, float> FrameUpdate;
        public static event Action OnReset;

        public static string DataFolder
        {
            get { return dataFolder; }
            set
            {
                dataFolder = value;
                if (value != null)
                {
                    Directory.CreateDirectory(value);
                }
                PlayerPrefs.Load();
            }
        }

        public static bool Online { get; set; } = true;
        public static DeviceOrientation Orientation { get; set; } = DeviceOrientation.Portrait;

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static void Seed(int seed)
        {
            Random.Seed(seed);
        }

        public static void SetMouse(Vector3 screenPosition, bool held)
        {
            Input.Set(screenPosition, held);
        }

        public static void RegisterScene(string name, Action build)
        {
            builders[name] = build;
        }

        internal static bool HasScene(string name)
        {
            return name != null && builders.ContainsKey(name);
        }

        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.prefabRoot = true;
            return go;
        }

        public static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.tf.parentTf == null && !go.prefabRoot)
                {
                    yield return go;
                }
            }
        }

        public static GameObject Find(string path)
        {
            string[] parts = path.Split(new[] { '/' }, 2);
            foreach (GameObject root in Roots())
            {
                if (root.name == parts[0])
                {
                    Transform t = parts.Length > 1 ? root.tf.Find(parts[1]) : root.tf;
                    if (t != null)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        public static void After(float unscaledSeconds, Action action)
        {
            After(unscaledSeconds, false, action);
        }

        internal static void After(float seconds, bool scaled, Action action)
        {
            timers.Add(new Timer { due = (scaled ? Time.clock : Time.unscaledClock) + seconds, scaled = scaled, frame = frame, action = action });
        }

        internal static bool Due(double due, bool scaled)
        {
            return (scaled ? Time.clock : Time.unscaledClock) + 1e-6 >= due;
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step(dt);
            }
        }

        public static void Step(float dt = 1f / 60f)
        {
            frame++;
            Input.BeginFrame();
            Time.Advance(dt);
            Component[] snapshot = components.ToArray();
            foreach (Component c in snapshot)
            {
                if (c.live && !c.started && !c.destroyed)
                {
                    c.started = true;
                    if (Messages.Call(c, "Start", null) is IEnumerator routine && c is MonoBehaviour mb)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
            // Only coroutine waits advance per fixed step in this stub; unlike Unity, which also
            // sends FixedUpdate to each enabled MonoBehaviour on every fixed step, no FixedUpdate
            // message is sent here.
            while (Time.fixedClock + Time.fixedDeltaTime <= Time.clock + 1e-6)
            {
                Time.fixedClock += Time.fixedDeltaTime;
                Coroutines.Tick(true);
            }
            SendToStarted(snapshot, "Update");
            Coroutines.Tick(false);
            if (FrameUpdate != null)
            {
                foreach (Action<float, float> hook in FrameUpdate.GetInvocationList())
                {
                    Guard(() => hook(Time.deltaTime, Time.unscaledDeltaTime));
                }
            }
            foreach (Timer t in timers.ToArray())
            {
                if (t.frame < frame && Due(t.due, t.scaled) && timers.Remove(t))
                {
                    Guard(t.action);
                }
            }
            SendToStarted(components.ToArray(), "LateUpdate");
            EndOfFrame();
        }

        static void SendToStarted(Component[] list, string message)
        {
            foreach (Component c in list)
            {
                if (c.live && c.started && !c.destroyed)
                {
                    Messages.Call(c, message, null);
                }
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Queued destroys, then a pending scene switch (whose Awakes may queue more destroys, done before any Start).
        static void EndOfFrame()
        {
            for (int pass = 0; pass < 2; pass++)
            {
                while (toDestroy.Count > 0)
                {
                    Object[] list = toDestroy.ToArray();
                    toDestroy.Clear();
                    foreach (Object o in list)
                    {
                        if (o)
                        {
                            DestroyNow(o);
                        }
                    }
                }
                if (pass == 0 && pendingScene != null)
                {
                    string name = pendingScene;
                    pendingScene = null;
                    SwitchScene(name);
                }
            }
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        static void SwitchScene(string name)
        {
            foreach (GameObject root in Roots())
            {
                if (!root.keep)
                {
                    DestroyNow(root);
                }
            }
            activeScene = name;
            suspended++;
            try
            {
                builders[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                suspended--;
            }
            List<Component> all = new List<Component>();
            foreach (Component c in components)
            {
                if (!c.destroyed && !c.go.IsPrefab && c.go.activeInHierarchy)
                {
                    all.Add(c);
                }
            }
            Wake(all);
            SceneManager.RaiseLoaded(name);
        }

        /// <summary>Sends OnApplicationPause(paused) then OnApplicationFocus(!paused) to every live component.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.live && !c.destroyed)
                {
                    Messages.Call(c, "OnApplicationPause", new object[] { paused });
                }
            }
            foreach (Component c in components.ToArray())
            {
                if (c.live && !c.destroyed)
                {
                    Messages.Call(c, "OnApplicationFocus", new object[] { !paused });
                }
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
            }
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            objects.Clear();
            components.Clear();
            toDestroy.Clear();
            timers.Clear();
            Coroutines.Clear();
            Input.Clear();
            Time.Clear();
            SceneManager.Clear();
            frame = 0;
            suspended = 0;
            activeScene = pendingScene = null;
            Online = true;
            Orientation = DeviceOrientation.Portrait;
            SetScreen(1080, 1920);
            Random.Seed(0);
            PlayerPrefs.Load();
            OnReset?.Invoke();
        }

        // ---- engine internals used by Object, GameObject, Behaviour and Transform ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Added(Component c)
        {
            components.Add(c);
        }

        internal static void Suspend(bool on)
        {
            suspended += on ? 1 : -1;
        }

        internal static void AfterAdd(Component c)
        {
            if (suspended == 0 && c.go.activeInHierarchy && !c.go.IsPrefab)
            {
                Wake(new List<Component> { c });
            }
        }

        internal static void Activate(GameObject go)
        {
            if (suspended == 0 && !go.IsPrefab)
            {
                List<Component> list = new List<Component>();
                Subtree(go, list, true);
                Wake(list);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            List<Component> list = new List<Component>();
            Subtree(go, list, false);
            foreach (Component c in list)
            {
                if (c.live)
                {
                    c.live = false;
                    Messages.Call(c, "OnDisable", null);
                }
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || !b.awoken || !b.go.activeInHierarchy)
            {
                return;
            }
            if (b.enabled && !b.live && suspended == 0)
            {
                b.live = true;
                Messages.Call(b, "OnEnable", null);
            }
            else if (!b.enabled && b.live)
            {
                b.live = false;
                Messages.Call(b, "OnDisable", null);
            }
        }

        static void Subtree(GameObject go, List<Component> list, bool activeOnly)
        {
            if (activeOnly && !go.active)
            {
                return;
            }
            list.AddRange(go.components);
            foreach (Transform child in go.tf.children.ToArray())
            {
                Subtree(child.gameObject, list, activeOnly);
            }
        }

        // Awake for every component not yet awake, then OnEnable for the enabled ones, in creation order.
        static void Wake(List<Component> list)
        {
            list.Sort((a, b) => a.id.CompareTo(b.id));
            foreach (Component c in list)
            {
                if (!c.awoken && !c.destroyed && c.go.activeInHierarchy)
                {
                    c.awoken = true;
                    if (c is Behaviour)
                    {
                        Messages.Call(c, "Awake", null);
                    }
                }
            }
            foreach (Component c in list)
            {
                if (c is Behaviour b && c.awoken && !c.live && b.enabled && !c.destroyed && c.go.activeInHierarchy)
                {
                    c.live = true;
                    Messages.Call(c, "OnEnable", null);
                }
            }
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && go.activeInHierarchy && !go.IsPrefab)
                    {
                        yield return go;
                    }
                }
                yield break;
            }
            foreach (Component c in components.ToArray())
            {
                if (type.IsInstanceOfType(c) && !c.destroyed && c.go.activeInHierarchy && !c.go.IsPrefab)
                {
                    yield return c;
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                List<Component> list = new List<Component>();
                Subtree(go, list, false);
                foreach (Component c in list)
                {
                    Finish(c);
                }
                List<Component> all = new List<Component>();
                Subtree(go, all, false);
                foreach (Component c in all)
                {
                    c.destroyed = true;
                    c.go.destroyed = true;
                }
                go.tf.parentTf?.children.Remove(go.tf);
                go.tf.parentTf = null;
            }
            else if (obj is Component c && !(obj is Transform))
            {
                Finish(c);
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else if (!(obj is Transform))
            {
                obj.destroyed = true;
            }
        }

        // OnDisable and OnDestroy, as the engine sends them to a component being destroyed.
        static void Finish(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c.live)
            {
                c.live = false;
                Messages.Call(c, "OnDisable", null);
            }
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
            }
            if (c.awoken && c is Behaviour)
            {
                c.awoken = false;
                Messages.Call(c, "OnDestroy", null);
            }
        }
    }
}
