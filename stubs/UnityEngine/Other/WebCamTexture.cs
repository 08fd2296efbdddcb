// Stand-in for the engine's WebCamTexture and WebCamDevice (UnityEngine): no camera device is present unless a test
// plugs one in (it is then listed in devices), and a texture never plays or updates.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WebCamKind { WideAngle = 1, Telephoto = 2, ColorAndDepth = 3, UltraWideAngle = 4 }

    public partial struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
        public WebCamKind kind { get; internal set; }
        public string depthCameraName { get { return null; } }
        public bool isAutoFocusPointSupported { get { return false; } }
    }

    public sealed partial class WebCamTexture : Texture
    {
        private static readonly List<WebCamDevice> present = new List<WebCamDevice>();

        static WebCamTexture()
        {
            EngineHost.Resetting += present.Clear;
        }

        /// Stand-in only: a camera the test plugs in (there is none otherwise).
        public static void Connect(string deviceName)
        {
            present.Add(new WebCamDevice { name = deviceName });
        }

        public static WebCamDevice[] devices { get { return present.ToArray(); } }

        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame { get { return false; } }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        public WebCamTexture() : this("", 0, 0, 0f)
        {
        }

        public WebCamTexture(string deviceName) : this(deviceName, 0, 0, 0f)
        {
        }

        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 0f)
        {
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 0f)
        {
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, float requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
            texWidth = 16;
            texHeight = 16;
        }

        public void Play()
        {
            Debug.LogError("Cannot start the webcam: no camera device is present.");
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public Color32[] GetPixels32(Color32[] colors = null)
        {
            return colors ?? new Color32[width * height];
        }

        public Color[] GetPixels()
        {
            return new Color[width * height];
        }

        public Color GetPixel(int x, int y)
        {
            return new Color(0f, 0f, 0f, 0f);
        }
    }
}
