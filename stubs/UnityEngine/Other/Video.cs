// Stand-in for the engine's UnityEngine.Video module: the player keeps its settings; Prepare reads the frame size of
// an MP4/MOV file (track header) and reports prepareCompleted, or errorReceived when the file is missing or not
// understood. No frames are decoded.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }

    public enum VideoTimeReference { Freerun = 0, InternalTime = 1, ExternalTime = 2 }

    public sealed partial class VideoClip : Object
    {
        public string originalPath { get; internal set; }
        public double length { get; internal set; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }
        public double frameRate { get; internal set; }
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.RenderTexture;
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoTimeReference timeReference { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public double time { get; set; }
        public long frame { get; set; }
        public double length { get { return 0d; } }
        public ulong frameCount { get { return 0; } }
        public float frameRate { get { return 0f; } }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public Texture texture { get { return targetTexture; } }

        public void Prepare()
        {
            string path = source == VideoSource.Url ? url : clip?.originalPath;
            if (path != null && path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = new Uri(path).LocalPath;
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || !TryReadSize(path, out uint w, out uint h))
            {
                errorReceived?.Invoke(this, "Can't play movie [" + path + "]");
                return;
            }
            width = w;
            height = h;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        private static bool TryReadSize(string path, out uint w, out uint h)
        {
            w = h = 0;
            byte[] head = new byte[Math.Min(new FileInfo(path).Length, 8 * 1024 * 1024)];
            using (FileStream fs = File.OpenRead(path))
            {
                fs.ReadExactly(head, 0, head.Length);
            }
            for (int i = 4; i + 4 <= head.Length; i++)
            {
                if (head[i] == 't' && head[i + 1] == 'k' && head[i + 2] == 'h' && head[i + 3] == 'd')
                {
                    int size = head[i - 4] << 24 | head[i - 3] << 16 | head[i - 2] << 8 | head[i - 1];
                    int end = i - 4 + size;
                    if (size < 84 || end > head.Length)
                    {
                        continue;
                    }
                    uint tw = (uint)(head[end - 8] << 8 | head[end - 7]);
                    uint th = (uint)(head[end - 4] << 8 | head[end - 3]);
                    if (tw > 0 && th > 0)
                    {
                        w = tw;
                        h = th;
                        return true;
                    }
                }
            }
            return false;
        }

        public void Play()
        {
            if (!isPrepared)
            {
                Prepare();
            }
            if (isPrepared)
            {
                isPlaying = true;
                isPaused = false;
                started?.Invoke(this);
            }
        }

        public void Pause()
        {
            isPaused = true;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            isPrepared = false;
            time = 0d;
        }

        public void StepForward()
        {
        }

        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }
    }
}
