// Stand-in for Klak.Spout's SpoutSender (outside package): no Spout host is present, so it only keeps its settings.
using UnityEngine;

namespace Klak.Spout
{
    public partial class SpoutSender : MonoBehaviour
    {
        public string spoutName = "Spout Sender";

        public bool keepAlpha;

        public CaptureMethod captureMethod;

        public Camera sourceCamera;

        public Texture sourceTexture;

        private SpoutResources resources;

        public void SetResources(SpoutResources resources)
        {
            this.resources = resources;
        }
    }
}
