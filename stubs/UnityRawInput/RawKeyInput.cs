// Stand-in for the raw key input library's global keyboard/mouse hook (UnityRawInput). There is no global
// hook here: key and mouse states are held in memory (a test sets them with SetKeyState/SetMouseState, the way
// a key press would reach the hook), and UpdateKeyboardState polls the keys it is given and raises
// OnKeyDown/OnKeyUp on each change, as the library's polling does.
using System;
using System.Collections.Generic;

namespace UnityRawInput
{
    public static partial class RawKeyInput
    {
        public struct MouseState
        {
            public bool left;
            public bool right;
            public bool mid;
        }

        public static event Action<RawKey> OnKeyDown;
        public static event Action<RawKey> OnKeyUp;

        public static bool IsRunning { get; private set; }
        public static MouseState CurrentMouseState { get; private set; }

        private static readonly HashSet<RawKey> heldKeys = new HashSet<RawKey>();
        private static readonly HashSet<RawKey> reportedKeys = new HashSet<RawKey>();
        private static MouseState heldMouse;

        static RawKeyInput()
        {
            UnityEngine.EngineHost.Resetting += Reset;
        }

        public static bool Start()
        {
            IsRunning = true;
            return true;
        }

        public static void Stop()
        {
            IsRunning = false;
        }

        public static void SetKeyState(RawKey key, bool down)
        {
            if (down)
            {
                heldKeys.Add(key);
            }
            else
            {
                heldKeys.Remove(key);
            }
        }

        public static void SetMouseState(bool left, bool right, bool mid)
        {
            heldMouse = new MouseState { left = left, right = right, mid = mid };
        }

        public static void UpdateMouseState()
        {
            CurrentMouseState = heldMouse;
        }

        public static void UpdateKeyboardState(List<RawKey> keysToCheck)
        {
            foreach (RawKey key in new HashSet<RawKey>(keysToCheck))
            {
                bool down = heldKeys.Contains(key);
                if (down && reportedKeys.Add(key))
                {
                    OnKeyDown?.Invoke(key);
                }
                else if (!down && reportedKeys.Remove(key))
                {
                    OnKeyUp?.Invoke(key);
                }
            }
        }

        public static void Reset()
        {
            heldKeys.Clear();
            reportedKeys.Clear();
            heldMouse = default;
            CurrentMouseState = default;
            IsRunning = false;
            OnKeyDown = null;
            OnKeyUp = null;
        }
    }
}
