// Stand-in for Lean GUI's LeanDrag (Lean.Gui), in the project's extended form: pointer drags move
// a drag end position kept inside HorizontalMin/Max and VerticalMin/Max (when min <= max); the
// owner reads it with DragTargetPos and moves the rect itself. Drag starts/ends (DragStartedStopped)
// and clicks that are not drags (Clicked) are passed to the widget set with SetWidget.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lean.Gui
{
    public partial class LeanDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        public float HorizontalMin;

        public float HorizontalMax;

        public float VerticalMin;

        public float VerticalMax;

        private Vector2 dragEndPos;

        private bool dragging;

        private bool pressed;

        private MonoBehaviour widget;

        public void SetWidget(MonoBehaviour widget)
        {
            this.widget = widget;
        }

        public bool IsDragging()
        {
            return dragging;
        }

        public bool IsCurrentlyPressed()
        {
            return pressed;
        }

        public Vector2 DragTargetPos()
        {
            var pos = dragEndPos;
            if (HorizontalMin <= HorizontalMax)
            {
                pos.x = Mathf.Clamp(pos.x, HorizontalMin, HorizontalMax);
            }
            if (VerticalMin <= VerticalMax)
            {
                pos.y = Mathf.Clamp(pos.y, VerticalMin, VerticalMax);
            }
            return pos;
        }

        public void ForceSetDragEndPos_X(float x)
        {
            dragEndPos.x = x;
        }

        public void ForceSetDragEndPos_Y(float y)
        {
            dragEndPos.y = y;
        }

        public void CancelIfDragging()
        {
            if (dragging)
            {
                dragging = false;
                Tell("DragStartedStopped", false);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            pressed = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressed = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!dragging)
            {
                Tell("Clicked", eventData);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (isActiveAndEnabled && !dragging)
            {
                dragging = true;
                Tell("DragStartedStopped", true);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                dragEndPos = DragTargetPos() + eventData.delta;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            CancelIfDragging();
        }

        private void Tell(string method, object value)
        {
            if (widget != null)
            {
                widget.GetType().GetMethod(method)?.Invoke(widget, new[] { value });
            }
        }
    }
}
