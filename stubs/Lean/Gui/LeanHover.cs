// Stand-in for Lean GUI's LeanHover (Lean.Gui): tracks whether a pointer is over the object.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lean.Gui
{
    public partial class LeanHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private bool hovering;

        partial void HoverStartedStopped(bool started);

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!hovering)
            {
                hovering = true;
                HoverStartedStopped(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (hovering)
            {
                hovering = false;
                HoverStartedStopped(false);
            }
        }
    }
}
