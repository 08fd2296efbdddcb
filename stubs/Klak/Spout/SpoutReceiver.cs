// Stand-in for Klak.Spout's SpoutReceiver (outside package): no Spout sender is present, so nothing is received.
using UnityEngine;

namespace Klak.Spout
{
    public partial class SpoutReceiver : MonoBehaviour
    {
        public string sourceName;

        public RenderTexture receivedTexture => null;
    }
}
