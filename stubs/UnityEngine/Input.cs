// Stand-in for the Unity engine's Input and KeyCode: keys, axes and the mouse are fed by the host
// through EngineHost between frames (call from the loop's thread). A key goes "down" for the one
// frame after the host holds it; a pressed key is released after its frame. KeyCode has Unity's values.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(),
            nextDown = new HashSet<KeyCode>(), taps = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        // As Unity's default input axes, the arrow keys drive Horizontal and Vertical when the
        // host's axis (the stick) is at rest.
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) && v != 0 ? v
            : axisName == "Horizontal" ? Keys(KeyCode.RightArrow, KeyCode.LeftArrow) : axisName == "Vertical" ? Keys(KeyCode.UpArrow, KeyCode.DownArrow) : 0;
        static float Keys(KeyCode positive, KeyCode negative) => (GetKey(positive) ? 1 : 0) - (GetKey(negative) ? 1 : 0);
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        internal static void BeginFrame()
        {
            down.Clear(); down.UnionWith(nextDown); nextDown.Clear();
        }
        internal static void EndFrame()
        {
            foreach (var k in taps) EngineHost.ReleaseKey(k);
            taps.Clear();
        }
        internal static void Reset()
        {
            foreach (var s in new[] { held, down, nextDown, taps }) s.Clear();
            axes.Clear();
            mousePosition = default;
        }
    }

    public enum KeyCode
    {
        None, Backspace = 8, Tab, Return = 13, Escape = 27, Space = 32, Delete = 127, Insert = 277, Home, End, PageUp, PageDown,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }
}
