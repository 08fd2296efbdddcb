// Stand-in for Unity UI Extensions' ReorderableList (UnityEngine.UI.Extensions): a list whose
// elements can be dragged; an element starting a drag raises OnElementGrabbed and ending it raises
// OnElementDropped, each with the element. No reordering of the layout.
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public partial class ReorderableList : MonoBehaviour
    {
        [System.Serializable]
        public struct ReorderableListEventStruct
        {
            public ReorderableListElement ListElement;
        }

        [System.Serializable]
        public class ReorderableListHandler : UnityEvent<ReorderableListEventStruct>
        {
        }

        public bool AllowMovingBetweenLists = true;

        public ReorderableListHandler OnElementGrabbed = new ReorderableListHandler();

        public ReorderableListHandler OnElementDropped = new ReorderableListHandler();
    }
}
