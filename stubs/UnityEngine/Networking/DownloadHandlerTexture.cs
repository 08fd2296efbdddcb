// Stand-in for the engine's DownloadHandlerTexture and UnityWebRequestTexture (UnityEngine.Networking):
// the received image becomes a Texture2D on first read (on the reading thread).
namespace UnityEngine.Networking
{
    public partial class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D decoded;

        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null)
                {
                    decoded = new Texture2D(2, 2);
                    decoded.LoadImage(data);
                }
                return decoded;
            }
        }
    }

    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
        }
    }
}
