// Stand-in for the engine's audio module (UnityEngine): AudioClip keeps real sample arrays, AudioSource keeps its
// settings and tracks play position on the engine clock (no sound is output), AudioSettings keeps its configuration,
// Microphone reports no devices unless a test connects one, which then records (the sound the test gives it).
// The audio thread runs along the engine clock and hands each DSP buffer to the active OnAudioFilterRead filters.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public partial struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed partial class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        private float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioClipLoadType loadType { get { return AudioClipLoadType.DecompressOnLoad; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool preloadAudioData { get { return true; } }
        public bool loadInBackground { get { return false; } }
        public bool ambisonic { get { return false; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be greater than zero");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.data = new float[lengthSamples * channels];
            pcmreadercallback?.Invoke(clip.data);
            return clip;
        }

        // Decodes PCM WAV (8/16/24/32-bit integer or 32-bit float) the way the engine's file loader would. Ogg Vorbis and
        // MP3 give a silent clip of the file's length, channels and rate (no decoder here); other data gives null.
        internal static AudioClip FromFileBytes(string name, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 44)
            {
                return null;
            }
            if (System.Text.Encoding.ASCII.GetString(bytes, 0, 4) == "OggS")
            {
                return FromOgg(name, bytes);
            }
            if (System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return FromMp3(name, bytes);
            }
            int pos = 12, format = 0, ch = 0, rate = 0, bits = 0;
            while (pos + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int len = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    ch = BitConverter.ToUInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                    if (format == 0xFFFE && len >= 26)
                    {
                        format = BitConverter.ToUInt16(bytes, body + 24);
                    }
                }
                else if (id == "data" && ch > 0 && bits >= 8)
                {
                    int step = bits / 8;
                    int count = Math.Min(len, bytes.Length - body) / step;
                    if (count / ch == 0)
                    {
                        return null;
                    }
                    AudioClip clip = Create(name, count / ch, ch, rate, false);
                    for (int i = 0; i < count / ch * ch; i++)
                    {
                        int o = body + i * step;
                        clip.data[i] = format == 3 && bits == 32 ? BitConverter.ToSingle(bytes, o)
                            : bits == 8 ? (bytes[o] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(bytes, o) / 32768f
                            : bits == 24 ? ((bytes[o] << 8 | bytes[o + 1] << 16 | bytes[o + 2] << 24) >> 8) / 8388608f
                            : BitConverter.ToInt32(bytes, o) / 2147483648f;
                    }
                    return clip;
                }
                pos = body + len + (len & 1);
            }
            return null;
        }

        private static AudioClip FromOgg(string name, byte[] b)
        {
            int id = IndexOf(b, "\u0001vorbis", 0);
            if (id < 0 || id + 16 > b.Length)
            {
                return null;
            }
            int ch = b[id + 11];
            int rate = BitConverter.ToInt32(b, id + 12);
            long granule = -1;
            for (int p = IndexOf(b, "OggS", 0); p >= 0 && p + 14 <= b.Length; p = IndexOf(b, "OggS", p + 4))
            {
                granule = Math.Max(granule, BitConverter.ToInt64(b, p + 6));
            }
            return ch > 0 && rate > 0 && granule > 0 ? Create(name, (int)Math.Min(granule, int.MaxValue / ch), ch, rate, false) : null;
        }

        private static AudioClip FromMp3(string name, byte[] b)
        {
            int[] rates1 = { 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
            int[] rates2 = { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
            int p = 0;
            if (b[0] == 'I' && b[1] == 'D' && b[2] == '3')
            {
                p = 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]);
            }
            long samples = 0;
            int rate = 0, ch = 0;
            while (p + 4 <= b.Length)
            {
                int version = (b[p + 1] >> 3) & 3, layer = (b[p + 1] >> 1) & 3, brIndex = b[p + 2] >> 4, srIndex = (b[p + 2] >> 2) & 3;
                if (b[p] != 0xFF || (b[p + 1] & 0xE0) != 0xE0 || version == 1 || layer != 1 || brIndex == 0 || brIndex == 15 || srIndex == 3)
                {
                    if (samples > 0)
                    {
                        break;
                    }
                    p++;
                    continue;
                }
                bool mpeg1 = version == 3;
                rate = (mpeg1 ? new[] { 44100, 48000, 32000 } : new[] { 22050, 24000, 16000 })[srIndex] / (version == 0 ? 2 : 1);
                ch = (b[p + 3] >> 6) == 3 ? 1 : 2;
                int bitrate = (mpeg1 ? rates1 : rates2)[brIndex - 1] * 1000;
                p += (mpeg1 ? 144 : 72) * bitrate / rate + ((b[p + 2] >> 1) & 1);
                samples += mpeg1 ? 1152 : 576;
            }
            return samples > 0 ? Create(name, (int)samples, ch, rate, false) : null;
        }

        private static int IndexOf(byte[] data, string ascii, int from)
        {
            return from >= data.Length ? -1 : data.AsSpan(from).IndexOf(System.Text.Encoding.ASCII.GetBytes(ascii)) is int i && i >= 0 ? from + i : -1;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0)
            {
                return false;
            }
            int total = this.data.Length;
            int start = ((offsetSamples * channels) % total + total) % total;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(start + i) % total];
            }
            return true;
        }

        public bool GetData(Span<float> data, int offsetSamples)
        {
            float[] copy = new float[data.Length];
            bool ok = GetData(copy, offsetSamples);
            copy.CopyTo(data);
            return ok;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0)
            {
                return false;
            }
            int total = this.data.Length;
            int start = ((offsetSamples * channels) % total + total) % total;
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(start + i) % total] = data[i];
            }
            return true;
        }

        // The audio thread's read: one sample of a frame (looping over the clip), a mono clip on every channel.
        internal float Sample(long frame, int channel)
        {
            return data.Length == 0 ? 0f : data[(int)(frame % samples) * channels + channel % channels];
        }

        public bool LoadAudioData()
        {
            return true;
        }

        public bool UnloadAudioData()
        {
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        private AudioClip sourceClip;
        private bool playing;
        private bool paused;
        private double startTime;
        private float pausedAt;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioClip clip
        {
            get { return sourceClip; }
            set
            {
                sourceClip = value;
                playing = false;
                paused = false;
                pausedAt = 0f;
            }
        }

        private static double Now()
        {
            return Time.timeAsDouble;
        }

        private float Elapsed()
        {
            return paused ? pausedAt : (float)((Now() - startTime) * pitch);
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || sourceClip == null)
                {
                    return false;
                }
                if (!loop && Elapsed() >= sourceClip.length)
                {
                    playing = false;
                    return false;
                }
                return true;
            }
        }

        public bool isVirtual { get { return false; } }

        public float time
        {
            get
            {
                if (sourceClip == null || sourceClip.length <= 0f || (!playing && !paused))
                {
                    return pausedAt;
                }
                float t = Elapsed();
                return loop ? t % sourceClip.length : Math.Min(t, sourceClip.length);
            }
            set
            {
                pausedAt = value;
                startTime = Now() - (pitch != 0f ? value / pitch : 0f);
            }
        }

        public int timeSamples
        {
            get { return sourceClip != null ? (int)(time * sourceClip.frequency) : 0; }
            set { time = sourceClip != null && sourceClip.frequency > 0 ? (float)value / sourceClip.frequency : 0f; }
        }

        public void Play()
        {
            Play(0UL);
        }

        public void Play(ulong delay)
        {
            playing = sourceClip != null;
            paused = false;
            pausedAt = 0f;
            startTime = Now();
        }

        public void PlayDelayed(float delay)
        {
            Play();
            startTime = Now() + delay;
        }

        public void PlayScheduled(double time)
        {
            Play();
        }

        public void SetScheduledEndTime(double time)
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            pausedAt = 0f;
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                pausedAt = Elapsed();
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                startTime = Now() - (pitch != 0f ? pausedAt / pitch : 0f);
            }
        }

        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
        }

        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
        }
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        public static void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
        }

        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }
    }

    public sealed partial class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static AudioConfiguration configuration = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512
        };

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        static AudioSettings()
        {
            AudioConfiguration initial = configuration;
            EngineHost.Resetting += () => configuration = initial;
        }

        public static int outputSampleRate { get { return configuration.sampleRate; } }
        public static AudioSpeakerMode driverCapabilities { get { return AudioSpeakerMode.Stereo; } }
        public static AudioSpeakerMode speakerMode { get { return configuration.speakerMode; } set { configuration.speakerMode = value; } }
        public static double dspTime { get { return clock.Elapsed.TotalSeconds; } }

        public static AudioConfiguration GetConfiguration()
        {
            return configuration;
        }

        public static bool Reset(AudioConfiguration config)
        {
            configuration = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = configuration.dspBufferSize;
            numBuffers = 4;
        }
    }

    // Stand-in only (not an engine name): the engine's audio thread, run by the frame loop along the engine clock. Each
    // DSP buffer (output rate and buffer size of AudioSettings, stereo unless the speaker mode is mono): a playing
    // AudioSource's clip goes through the filters on its object, then into the mix at the source's volume; the
    // filters on an AudioListener's object get that mix; any other active filter gets silence.
    internal static class AudioThread
    {
        private static double pendingFrames;

        internal static void Run(float seconds, Component[] live)
        {
            AudioConfiguration config = AudioSettings.GetConfiguration();
            int channels = config.speakerMode == AudioSpeakerMode.Mono ? 1 : 2, size = config.dspBufferSize;
            var filters = live.Where(c => c.enableCalled && !c.destroyed && c is MonoBehaviour && Filter(c) != null).GroupBy(c => c.gameObject).ToList();
            pendingFrames = filters.Count == 0 ? 0 : pendingFrames + seconds * config.sampleRate;
            for (int block = 0; pendingFrames >= size; block++, pendingFrames -= size)
            {
                float[] mix = new float[size * channels];
                foreach (AudioSource source in live.OfType<AudioSource>().Where(s => s.enableCalled && !s.destroyed))
                {
                    bool playing = source.isPlaying;
                    float[] data = new float[mix.Length];
                    double step = playing ? (double)source.clip.frequency / config.sampleRate : 0;
                    for (int i = 0; playing && i < data.Length; i++)
                    {
                        long frame = source.timeSamples + (long)((block * size + i / channels) * step);
                        data[i] = source.loop || frame < source.clip.samples ? source.clip.Sample(frame, i % channels) : 0f;
                    }
                    Apply(filters.FirstOrDefault(g => g.Key == source.gameObject), data, channels);
                    for (int i = 0; playing && !source.mute && i < mix.Length; i++)
                    {
                        mix[i] += data[i] * source.volume;
                    }
                }
                foreach (var group in filters.Where(g => g.Key.GetComponent<AudioSource>() == null))
                {
                    bool listener = group.Key.GetComponent<AudioListener>() is AudioListener l && l.enableCalled;
                    Apply(group, listener ? mix.Select(v => v * AudioListener.volume).ToArray() : new float[mix.Length], channels);
                }
            }
        }

        private static MethodInfo Filter(Component c) => Messages.Find(c.GetType(), "OnAudioFilterRead", 2);

        private static void Apply(IEnumerable<Component> group, float[] data, int channels)
        {
            foreach (Component c in group ?? Enumerable.Empty<Component>())
            {
                Messages.Invoke(c, Filter(c), new object[] { data, channels });
            }
        }
    }

    public sealed partial class Microphone
    {
        private static readonly List<string> present = new List<string>();
        private static readonly Dictionary<string, float[]> sounds = new Dictionary<string, float[]>();
        // Recording devices: the clip's frequency and sample count and the engine time recording started.
        private static readonly Dictionary<string, (int frequency, int samples, double since)> recording = new Dictionary<string, (int, int, double)>();

        static Microphone()
        {
            EngineHost.Resetting += () => { present.Clear(); recording.Clear(); sounds.Clear(); };
        }

        /// Stand-in only: a device the test plugs in (there is none otherwise); it hears the given sound over and over
        /// (mono samples), or silence.
        public static void Connect(string deviceName, float[] sound = null)
        {
            present.Add(deviceName);
            sounds[deviceName] = sound;
        }

        public static string[] devices { get { return present.ToArray(); } }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (present.Count == 0 || (!string.IsNullOrEmpty(deviceName) && !present.Contains(deviceName)))
            {
                Debug.LogError("Starting Microphone failed. No microphone device found: \"" + deviceName + "\"");
                return null;
            }
            AudioClip clip = AudioClip.Create("Microphone", Math.Max(1, lengthSec * frequency), 1, frequency, false);
            if (sounds.TryGetValue(string.IsNullOrEmpty(deviceName) ? present[0] : deviceName, out float[] sound) && sound?.Length > 0)
            {
                clip.SetData(Enumerable.Range(0, clip.samples).Select(i => sound[i % sound.Length]).ToArray(), 0);
            }
            recording[deviceName ?? ""] = (frequency, clip.samples, Time.timeAsDouble);
            return clip;
        }

        public static void End(string deviceName)
        {
            recording.Remove(deviceName ?? "");
        }

        public static bool IsRecording(string deviceName)
        {
            return recording.ContainsKey(deviceName ?? "");
        }

        /// The write head in samples: the first sample is written at once, then it follows the engine clock as
        /// AudioSource's play position does.
        public static int GetPosition(string deviceName)
        {
            if (!recording.TryGetValue(deviceName ?? "", out var r))
            {
                return 0;
            }
            return (int)((1 + (long)((Time.timeAsDouble - r.since) * r.frequency)) % r.samples);
        }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public bool ClearFloat(string name)
        {
            return parameters.Remove(name);
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return new AudioMixerGroup[0];
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            return null;
        }
    }

    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }

    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public partial class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        public void TransitionTo(float timeToReach)
        {
        }
    }
}
