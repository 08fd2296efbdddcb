// Stand-in for VirtualEscapes' Dimmer (VirtualEscapes.Common): keeps the screen brightness (0 to 1)
// it would darken the view to; nothing is drawn.
using UnityEngine;

namespace VirtualEscapes.Common
{
    public partial class Dimmer : MonoBehaviour
    {
        public float brightness = 1f;
    }
}
