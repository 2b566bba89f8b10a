// Stand-in for UnityEngine.Input: the mouse, touches and keys that StandIn.Host sets; a button is
// "down" in the first frame it is held and "up" in the first frame after it is let go; a tapped
// key is "down" in the next frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        W = 119,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly bool[] _buttons = new bool[3];
        private static readonly bool[] _buttonsDown = new bool[3];
        private static readonly bool[] _buttonsUp = new bool[3];
        private static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }

        public static bool multiTouchEnabled { get; set; } = true;

        public static Touch[] touches { get { return _touches.ToArray(); } }

        public static int touchCount { get { return _touches.Length; } }

        /// <summary>
        /// Only mouse buttons 0 to 2 are kept here, so any other button index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static bool GetMouseButton(int button) { return _buttons[button]; }

        public static bool GetMouseButtonDown(int button) { return _buttonsDown[button]; }

        public static bool GetMouseButtonUp(int button) { return _buttonsUp[button]; }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }

        /// <summary>Takes the host's input state for the frame that begins.</summary>
        internal static void BeginFrame()
        {
            var state = StandIn.Host.InputState;
            mousePosition = state.MousePosition;
            for (int i = 0; i < _buttons.Length; i++)
            {
                // A click the host records between frames counts as the button being held for this
                // one frame, so GetMouseButtonDown is true now and GetMouseButtonUp in the next
                // frame, even when both the press and the release came before this frame.
                bool now = state.Buttons[i] || state.Clicks[i];
                _buttonsDown[i] = now && !_buttons[i];
                _buttonsUp[i] = !now && _buttons[i];
                _buttons[i] = now;
                state.Clicks[i] = false;
            }
            _down.Clear();
            // A key that was also tapped in the previous frame is still in the held set, so it is
            // not down again.
            _down.UnionWith(state.Taps.Where(k => !_held.Contains(k)));
            _held.Clear();
            _held.UnionWith(state.Taps);
            state.Taps.Clear();
            _touches = state.Touches.ToArray();
            state.Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < state.Touches.Count; i++)
            {
                var t = state.Touches[i];
                t.phase = TouchPhase.Stationary;
                state.Touches[i] = t;
            }
        }

        internal static void Reset()
        {
            _held.Clear();
            _down.Clear();
            for (int i = 0; i < _buttons.Length; i++) _buttons[i] = _buttonsDown[i] = _buttonsUp[i] = false;
            _touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }
}
