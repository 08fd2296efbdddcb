// Stand-in for the engine's ContentSizeFitter (UnityEngine.UI): no layout runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ContentSizeFitter : UIBehaviour
    {
    }
}
