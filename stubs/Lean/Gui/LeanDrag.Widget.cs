// Stand-in for Lean GUI's LeanDrag (Lean.Gui), the project's widget link: drag starts, drag ends
// and clicks are reported to the VTSWidget set with SetWidget.
using UnityEngine.EventSystems;

namespace Lean.Gui
{
    public partial class LeanDrag
    {
        private VTSWidget widget;

        public void SetWidget(VTSWidget widget)
        {
            this.widget = widget;
        }

        partial void DragStartedStopped(bool started)
        {
            if (widget != null)
            {
                widget.DragStartedStopped(started);
            }
        }

        partial void Clicked(PointerEventData eventData)
        {
            if (widget != null)
            {
                widget.Clicked(eventData);
            }
        }
    }
}
