// Stand-in for the engine's UploadHandler and UploadHandlerRaw (UnityEngine.Networking): the bytes a request sends.
using System;

namespace UnityEngine.Networking
{
    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
