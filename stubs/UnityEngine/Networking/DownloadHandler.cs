// Stand-in for the engine's DownloadHandler and DownloadHandlerBuffer (UnityEngine.Networking): keep the received bytes.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        private byte[] received;

        public byte[] data
        {
            get { return received; }
        }

        public string text
        {
            get { return received == null ? null : Encoding.UTF8.GetString(received).TrimStart('\uFEFF'); }
        }

        internal virtual void Receive(byte[] bytes)
        {
            received = bytes;
        }

        public virtual void Dispose()
        {
        }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
