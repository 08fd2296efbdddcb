// Stand-in for Lean GUI's LeanHover (Lean.Gui), the project's widget link: hover starts and ends
// are reported to the VTSWidget set with SetWidget.
namespace Lean.Gui
{
    public partial class LeanHover
    {
        private VTSWidget widget;

        public void SetWidget(VTSWidget widget)
        {
            this.widget = widget;
        }

        partial void HoverStartedStopped(bool started)
        {
            if (widget != null)
            {
                widget.HoverStartedStopped(started);
            }
        }
    }
}
