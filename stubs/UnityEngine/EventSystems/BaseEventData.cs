// Stand-in for the engine's BaseEventData (UnityEngine.EventSystems): the data handed to UI event handlers.
namespace UnityEngine.EventSystems
{
    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
    }
}
