// Stand-in for the controller input library's interactive mapper (Rewired.InputMapper): with no physical input
// it waits until stopped; Start/Stop report through its events as the library does.
using System;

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

        public bool Start(Context context)
        {
            status = Status.Listening;
            return true;
        }

        public void Stop()
        {
            if (status == Status.Idle)
            {
                return;
            }
            status = Status.Idle;
            StoppedEvent?.Invoke(new StoppedEventData());
        }
    }
}
