// Stand-in for the engine's DownloadHandlerAudioClip and UnityWebRequestMultimedia (UnityEngine.Networking):
// PCM WAV files become an AudioClip with their samples; other formats give a clip without samples.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public partial class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string clipName;
        private AudioClip decoded;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            clipName = Path.GetFileNameWithoutExtension(url);
        }

        public AudioClip audioClip
        {
            get
            {
                if (decoded == null && data != null)
                {
                    decoded = Decode(clipName, data);
                }
                return decoded;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
        }

        private static AudioClip Decode(string name, byte[] bytes)
        {
            int channels = 1;
            int frequency = 44100;
            int bits = 16;
            int pos = 12;
            if (bytes.Length >= 12 && bytes[0] == 'R' && bytes[1] == 'I' && bytes[2] == 'F' && bytes[3] == 'F')
            {
                while (pos + 8 <= bytes.Length)
                {
                    string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                    int size = BitConverter.ToInt32(bytes, pos + 4);
                    int body = pos + 8;
                    if (id == "fmt " && size >= 16)
                    {
                        channels = BitConverter.ToInt16(bytes, body + 2);
                        frequency = BitConverter.ToInt32(bytes, body + 4);
                        bits = BitConverter.ToInt16(bytes, body + 14);
                    }
                    else if (id == "data" && (bits == 8 || bits == 16))
                    {
                        int bytesPerSample = bits / 8;
                        int count = Math.Min(size, bytes.Length - body) / bytesPerSample;
                        var samples = new float[count];
                        for (int i = 0; i < count; i++)
                        {
                            int at = body + i * bytesPerSample;
                            samples[i] = bits == 16 ? BitConverter.ToInt16(bytes, at) / 32768f : (bytes[at] - 128) / 128f;
                        }
                        AudioClip clip = AudioClip.Create(name, Math.Max(1, count / Math.Max(1, channels)), Math.Max(1, channels), frequency, false);
                        clip.SetData(samples, 0);
                        return clip;
                    }
                    pos = body + size + (size & 1);
                }
            }
            return AudioClip.Create(name, 1, channels, frequency, false);
        }
    }

    public static partial class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }
}
