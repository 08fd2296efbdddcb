// Stand-in for Lean GUI's LeanHover (Lean.Gui), in the project's extended form: tracks whether a
// pointer is over the object and passes hover starts/ends (HoverStartedStopped) to the widget set
// with SetWidget.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lean.Gui
{
    public partial class LeanHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private bool hovering;

        private MonoBehaviour widget;

        public void SetWidget(MonoBehaviour widget)
        {
            this.widget = widget;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!hovering)
            {
                hovering = true;
                Tell(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (hovering)
            {
                hovering = false;
                Tell(false);
            }
        }

        private void Tell(bool started)
        {
            if (widget != null)
            {
                widget.GetType().GetMethod("HoverStartedStopped")?.Invoke(widget, new object[] { started });
            }
        }
    }
}
