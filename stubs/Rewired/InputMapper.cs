// Stand-in for the controller input library's interactive mapper (Rewired.InputMapper): once started it listens
// until an element of its map's joystick moves in the asked range (checked each frame by the input manager), maps
// that element to the asked action and reports it, or until stopped; Start/Stop report through its events as the
// library does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public partial class InputMapper
    {
        public enum Status
        {
            Idle,
            Listening
        }

        public enum ConflictResponse
        {
            Cancel,
            Replace,
            Add,
            Ignore
        }

        public partial class Context
        {
            public string actionName;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
        }

        public partial class InputMappedEventData
        {
        }

        public partial class StoppedEventData
        {
        }

        public partial class ConflictFoundEventData
        {
            public Action<ConflictResponse> responseCallback;
        }

        public Status status { get; private set; } = Status.Idle;

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;

        internal static readonly List<InputMapper> listening = new List<InputMapper>();
        private Context context;

        public bool Start(Context context)
        {
            this.context = context;
            status = Status.Listening;
            listening.Add(this);
            return true;
        }

        public void Stop()
        {
            if (status == Status.Idle)
            {
                return;
            }
            status = Status.Idle;
            listening.Remove(this);
            StoppedEvent?.Invoke(new StoppedEventData());
        }

        internal static void MapMovedElements()
        {
            foreach (InputMapper mapper in listening.ToArray())
            {
                ControllerMap map = mapper.context.controllerMap;
                string element = ReInput.controllers.Joysticks.FirstOrDefault(j => j.id == map.controllerId)?.MovedElement(mapper.context.actionRange);
                if (element != null)
                {
                    map.elementMaps.Add((mapper.context.actionName, element, mapper.context.actionRange));
                    mapper.status = Status.Idle;
                    listening.Remove(mapper);
                    mapper.InputMappedEvent?.Invoke(new InputMappedEventData());
                }
            }
        }
    }
}
