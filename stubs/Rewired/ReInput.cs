// Stand-in for the controller input library's static entry point (Rewired.ReInput). No controller is present
// unless a test connects one with controllers.Connect; players are created on first request by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        public static bool isReady => InputManager.IsEnabled;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static readonly TimeHelper time = new TimeHelper();
        public static UserDataStore userDataStore { get; internal set; }

        static ReInput()
        {
            EngineHost.Resetting += () =>
            {
                players.Clear();
                controllers.Clear();
                userDataStore = null;
                InputMapper.listening.Clear();
                ControllerConnectedEvent = null;
                ControllerPreDisconnectEvent = null;
                ControllerDisconnectedEvent = null;
            };
        }

        public partial class PlayerHelper
        {
            private readonly Dictionary<string, Player> byName = new Dictionary<string, Player>();

            public Player GetPlayer(string name)
            {
                if (!byName.TryGetValue(name, out Player player))
                {
                    player = new Player(byName.Count, name);
                    byName[name] = player;
                }
                return player;
            }

            internal IEnumerable<Player> All => byName.Values;

            internal void Clear() => byName.Clear();
        }

        public partial class ControllerHelper
        {
            private readonly List<Joystick> joysticks = new List<Joystick>();

            public IList<Joystick> Joysticks => joysticks.AsReadOnly();

            public void Connect(Joystick joystick)
            {
                joysticks.Add(joystick);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
            }

            public void Disconnect(Joystick joystick)
            {
                ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
                joysticks.Remove(joystick);
                joystick.isConnected = false;
                ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
            }

            internal void Clear() => joysticks.Clear();
        }

        public partial class TimeHelper
        {
            public float unscaledTime => Time.unscaledTime;
        }
    }
}
