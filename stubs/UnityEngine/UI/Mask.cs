// Stand-in for the engine's Mask (UnityEngine.UI): nothing is drawn, so nothing is clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Mask : UIBehaviour
    {
    }
}
