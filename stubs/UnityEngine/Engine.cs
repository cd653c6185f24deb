// A stand-in for Unity, which can't be had here: the engine's own part, which the host calls
// and plugins never do. It steps frames, presses keys, takes clicks and records each frame's
// GUI as text lines instead of rendering it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Object
    {
        internal bool started;

        /// <summary>Unity calls Awake, Start, Update and OnGUI by name, private ones too.</summary>
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class GameObject
    {
        public GameObject(string name) { }

        /// <summary>Creates the component and runs its Awake at once, as Unity does.</summary>
        public MonoBehaviour AddComponent(Type type)
        {
            var component = (MonoBehaviour)Activator.CreateInstance(type);
            Engine.components.Add(component);
            component.Call("Awake");
            return component;
        }
    }

    /// <summary>A click on the N-th button or toggle with a text, or a value for the N-th slider.</summary>
    public class Request
    {
        public string Text;
        public int N = 1;
        public float? Value;
        /// <summary>Set by the first frame that draws the matching control.</summary>
        public bool Taken;
    }

    public static class Engine
    {
        const float FrameTime = 1f / 60f;
        internal static readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        internal static List<string> record = new List<string>();
        internal static int buttonsSeen, slidersSeen;

        /// <summary>The GUI of the last frame, one line a control, in the order drawn.</summary>
        public static List<string> Screen { get; private set; } = new List<string>();
        /// <summary>Waits until a frame draws the control that it names.</summary>
        public static Request Pending;

        /// <summary>The key is down in the next frame only.</summary>
        public static void Press(KeyCode key) => keysPressed.Add(key);
        /// <summary>A click also holds the left mouse button down in the next frame, as Unity's Input reports it.</summary>
        public static Request Click(string text, int n = 1)
        {
            Press(KeyCode.Mouse0);
            return Pending = new Request { Text = text, N = n };
        }
        public static Request Slide(int n, float value) => Pending = new Request { N = n, Value = value };

        /// <summary>A fresh engine: no components, no input, time at zero.</summary>
        public static void Reset()
        {
            components.Clear();
            keysDown.Clear();
            keysPressed.Clear();
            Screen = new List<string>();
            Pending = null;
            Time.unscaledTime = 0f;
            UnityEngine.Screen.width = 1920;
        }

        /// <summary>One frame: Start for new components, then Update, then OnGUI.</summary>
        public static void Step()
        {
            keysDown = keysPressed;
            keysPressed = new HashSet<KeyCode>();
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            var live = components.ToArray();
            foreach (var c in live) if (!c.started) { c.started = true; c.Call("Start"); }
            foreach (var c in live) c.Call("Update");
            record = new List<string>();
            buttonsSeen = slidersSeen = 0;
            foreach (var c in live) c.Call("OnGUI");
            Screen = record;
            keysDown.Clear();
        }
    }
}
