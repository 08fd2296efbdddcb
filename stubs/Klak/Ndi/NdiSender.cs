// Stand-in for the NDI output components (Klak.Ndi.NdiSender and the older Klak.Ndi.Old.NdiSender); no NDI
// runtime is present here.
using UnityEngine;

namespace Klak.Ndi
{
    public partial class NdiSender : MonoBehaviour
    {
        public string ndiName;

        public Texture sourceTexture;
    }
}

namespace Klak.Ndi.Old
{
    public partial class NdiSender : MonoBehaviour
    {
        public string ndiName;

        public bool useManualSize;

        public int targetWidth;

        public int targetHeight;
    }
}
