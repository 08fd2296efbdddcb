// Stand-in for the engine's RaycastResult (UnityEngine.EventSystems): one UI hit.
namespace UnityEngine.EventSystems
{
    public partial struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int sortingOrder;

        public void Clear()
        {
            this = default;
        }
    }
}
