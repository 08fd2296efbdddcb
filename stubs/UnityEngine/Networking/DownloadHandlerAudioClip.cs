// Stand-in for the engine's DownloadHandlerAudioClip and UnityWebRequestMultimedia (UnityEngine.Networking):
// the received bytes become an AudioClip on first read, decoded by the audio stand-in's file loader.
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
                    decoded = AudioClip.FromFileBytes(clipName, data);
                }
                return decoded;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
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
