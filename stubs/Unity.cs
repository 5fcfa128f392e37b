// Stand-in for the Unity engine and its input system: live objects, a frame loop run by the host,
// unscaled time and a keyboard whose key presses the host makes.
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { DontUnloadUnusedAsset = 32 }

    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> Live = new();

        public Object() => Live.Add(this);

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static Object Instantiate(Object original)
        {
            var copy = (Object)original.MemberwiseClone();
            Live.Add(copy);
            return copy;
        }
    }

    public class MonoBehaviour : Object
    {
        public MonoBehaviour(IntPtr pointer) { }
    }

    public static class Resources
    {
        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Type type) =>
            new(Object.Live.Where(type.IsInstanceOfType).ToArray());
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    // The host's side of the engine: each frame calls Update once on every added component.
    public static class FrameLoop
    {
        internal static readonly List<MonoBehaviour> Components = new();

        // Unloads everything: no components, no live objects, time back at 0.
        public static void Reset()
        {
            Components.Clear();
            Object.Live.Clear();
            Time.unscaledTime = 0;
        }

        // A frame secondsLater after the last one, with that key pressed in it.
        public static void Frame(float secondsLater = 0, Key pressed = Key.None)
        {
            Time.unscaledTime += secondsLater;
            Keyboard.current.Pressed = pressed;
            foreach (var component in Components.ToArray())
                component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
            Keyboard.current.Pressed = Key.None;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public record KeyControl(bool wasPressedThisFrame);

    public class Keyboard
    {
        public static Keyboard current { get; } = new();

        internal Key Pressed;

        public KeyControl this[Key key] => new(key != Key.None && key == Pressed);
    }
}
