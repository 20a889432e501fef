// Stand-in for the engine (UnityEngine.dll): Input, Time and Screen, fed by the start program,
// and the frame loop that sends the MonoBehaviour messages as the engine does. Not the engine's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Input
    {
        /// <summary>Pixels from the bottom-left corner of the screen.</summary>
        public static Vector3 mousePosition { get { return new Vector3(Player.mouse.x, Screen.height - Player.mouse.y, 0); } }
        public static bool GetMouseButton(int button) { return !Player.reset && Player.held[button]; }
        public static bool GetMouseButtonDown(int button) { return !Player.reset && Player.down[button]; }
        public static bool GetMouseButtonUp(int button) { return !Player.reset && Player.up[button]; }
        public static bool GetKeyDown(string name) { return !Player.reset && Player.keys.Contains(name); }
        public static float GetAxis(string axisName) { return !Player.reset && axisName == "Mouse ScrollWheel" ? Player.wheel : 0f; }
        /// <summary>Every button and axis reads as released for the rest of this frame.</summary>
        public static void ResetInputAxes() { Player.reset = true; }
    }

    public sealed class Time
    {
        public static float deltaTime { get { return Engine.DeltaTime; } }
    }

    public sealed class Screen
    {
        public static int width { get { return Engine.ScreenWidth; } }
        public static int height { get { return Engine.ScreenHeight; } }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The player's mouse and keyboard, as the start program hands them in.</summary>
    public static class Player
    {
        /// <summary>Mouse position in GUI coordinates: pixels from the top-left corner.</summary>
        public static Vector2 mouse;
        internal static bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        internal static HashSet<string> keys = new HashSet<string>();
        internal static float wheel;
        internal static string typed = string.Empty;
        internal static bool reset;
        static readonly bool[] pendingDown = new bool[3], pendingUp = new bool[3];
        static readonly HashSet<string> pendingKeys = new HashSet<string>();
        static float pendingWheel;
        static string pendingTyped = string.Empty;

        public static void Press(int button) { pendingDown[button] = true; }
        public static void Release(int button) { pendingUp[button] = true; }
        public static void Key(string name) { pendingKeys.Add(name); }
        public static void Scroll(float axis) { pendingWheel += axis; }
        /// <summary>Text for the focused text field; '\b' deletes the last character.</summary>
        public static void Type(string text) { pendingTyped += text; }

        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                down[i] = pendingDown[i] && !held[i];
                up[i] = pendingUp[i] && (held[i] || down[i]);
                held[i] = (held[i] || down[i]) && !up[i];
                pendingDown[i] = pendingUp[i] = false;
            }
            keys = new HashSet<string>(pendingKeys);
            pendingKeys.Clear();
            wheel = pendingWheel;
            pendingWheel = 0;
            typed = pendingTyped;
            pendingTyped = string.Empty;
            reset = false;
        }
    }

    /// <summary>
    /// The scene and the frame loop: Awake when a MonoBehaviour is added, Start before its first
    /// Update, then each frame Update, LateUpdate, the particle step and OnGUI; OnLevelWasLoaded on a
    /// scene change. Destroy takes effect at the end of the current step, as in the engine.
    /// </summary>
    public static class Engine
    {
        public static float DeltaTime = 1f / 30f;
        public static int ScreenWidth = 1280;
        public static int ScreenHeight = 720;
        public static int FrameCount { get; private set; }
        public static int Level { get; private set; }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();

        internal static void Register(GameObject go) { objects.Add(go); }
        /// <summary>Every live game object, in the order they were made.</summary>
        public static List<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToList(); }

        internal static void AddBehaviour(MonoBehaviour b)
        {
            behaviours.Add(b);
            Send(b, "Awake");
        }

        /// <summary>Locked, as a finalizer may call Destroy from the collector's thread.</summary>
        internal static void QueueDestroy(Object o) { lock (destroyQueue) if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject go = o as GameObject;
            Component c = o as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                foreach (Component k in go.components) k.destroyed = true;
                objects.Remove(go);
            }
            else if (c != null && !(c is Transform))
            {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }
        static void FlushDestroyed()
        {
            Object[] queued;
            lock (destroyQueue)
            {
                queued = destroyQueue.ToArray();
                destroyQueue.Clear();
            }
            foreach (Object o in queued) DestroyNow(o);
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy) yield return b;
        }

        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                args.Select(a => a.GetType()).ToArray(), null);
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Log(e.InnerException); }
        }

        /// <summary>As in the engine, an exception in a message is logged and the frame goes on.</summary>
        internal static void Log(Exception e) { Console.Error.WriteLine(e); }

        /// <summary>Runs one frame with the input the player handed in since the last one.</summary>
        public static void Frame()
        {
            Player.BeginFrame();
            FrameCount++;
            foreach (MonoBehaviour b in Live())
                if (started.Add(b)) Send(b, "Start");
            FlushDestroyed();
            foreach (MonoBehaviour b in Live()) Send(b, "Update");
            FlushDestroyed();
            foreach (MonoBehaviour b in Live()) Send(b, "LateUpdate");
            FlushDestroyed();
            foreach (GameObject go in AllObjects())
            {
                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                if (ps != null && go.activeInHierarchy) ps.Simulate(DeltaTime);
            }
            // As in the engine, OnGUI runs for a layout pass and then for the pass with the input.
            foreach (bool layout in new[] { true, false })
            {
                Gui.BeginFrame(layout);
                foreach (MonoBehaviour b in Live()) Send(b, "OnGUI");
                Gui.EndFrame();
            }
            FlushDestroyed();
        }

        /// <summary>Loads another scene: every object not kept with DontDestroyOnLoad goes, then OnLevelWasLoaded.</summary>
        public static void LoadLevel(int level)
        {
            Level = level;
            foreach (GameObject go in AllObjects())
                if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
            foreach (MonoBehaviour b in Live()) Send(b, "OnLevelWasLoaded", level);
        }
    }
}
