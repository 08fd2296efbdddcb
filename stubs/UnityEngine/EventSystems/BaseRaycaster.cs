// Stand-in for the engine's BaseRaycaster (UnityEngine.EventSystems): nothing is drawn, so nothing is hit.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract partial class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
