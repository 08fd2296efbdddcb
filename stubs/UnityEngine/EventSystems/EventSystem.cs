// Stand-in for the engine's EventSystem (UnityEngine.EventSystems): keeps the selection; no pointer device, so raycasts find nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set { s_Current = value; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public bool alreadySelecting { get; private set; }

        protected virtual void OnEnable()
        {
            if (s_Current == null)
            {
                s_Current = this;
            }
        }

        protected virtual void OnDisable()
        {
            if (s_Current == this)
            {
                s_Current = null;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting || selected == currentSelectedGameObject)
            {
                return;
            }
            alreadySelecting = true;
            var data = new BaseEventData(this);
            if (currentSelectedGameObject != null)
            {
                foreach (var handler in currentSelectedGameObject.GetComponents<IDeselectHandler>())
                {
                    handler.OnDeselect(data);
                }
            }
            currentSelectedGameObject = selected;
            if (selected != null)
            {
                foreach (var handler in selected.GetComponents<ISelectHandler>())
                {
                    handler.OnSelect(data);
                }
            }
            alreadySelecting = false;
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }
}
