// Stand-in for Unity UI Extensions' ReorderableListElement (UnityEngine.UI.Extensions): an element of
// a ReorderableList among its parents; see ReorderableList for the events its drags raise.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public partial class ReorderableListElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private ReorderableList list;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (list != null)
            {
                return;
            }
            list = GetComponentInParent<ReorderableList>();
            if (list != null)
            {
                list.OnElementGrabbed.Invoke(new ReorderableList.ReorderableListEventStruct { ListElement = this });
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (list != null)
            {
                var droppedFrom = list;
                list = null;
                droppedFrom.OnElementDropped.Invoke(new ReorderableList.ReorderableListEventStruct { ListElement = this });
            }
        }
    }
}
