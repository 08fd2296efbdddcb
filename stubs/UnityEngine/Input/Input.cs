// Stand-in for the engine's Input (UnityEngine): no device is present, so everything is idle until a test sets
// key, mouse or axis state through the stand-in setters; a key set down or up shows as Down/Up in the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> downFrames = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> upFrames = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        static Input()
        {
            EngineHost.Resetting += ResetState;
        }

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static int touchCount
        {
            get { return 0; }
        }

        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Unknown;

        public static bool GetKey(KeyCode key)
        {
            lock (held)
            {
                return held.Contains(key);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (held)
            {
                return downFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;
            }
        }

        public static bool GetKeyUp(KeyCode key)
        {
            lock (held)
            {
                return upFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;
            }
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            lock (axes)
            {
                return axes.TryGetValue(axisName, out float value) ? value : 0f;
            }
        }

        public static void SetKey(KeyCode key, bool down)
        {
            lock (held)
            {
                if (down && held.Add(key))
                {
                    downFrames[key] = Time.frameCount + 1;
                }
                else if (!down && held.Remove(key))
                {
                    upFrames[key] = Time.frameCount + 1;
                }
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            lock (axes)
            {
                axes[axisName] = value;
            }
        }

        private static void ResetState()
        {
            lock (held)
            {
                held.Clear();
                downFrames.Clear();
                upFrames.Clear();
            }
            lock (axes)
            {
                axes.Clear();
            }
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
            deviceOrientation = DeviceOrientation.Unknown;
        }
    }
}
