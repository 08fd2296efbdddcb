// Stand-in for the controller input library's Player (Rewired): reads an action as the strongest value any of
// its assigned joysticks reports for that action name.
using System.Collections.Generic;

namespace Rewired
{
    public partial class Player
    {
        public int id { get; }
        public string name { get; }
        public readonly ControllerHelper controllers = new ControllerHelper();

        public Player(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public float GetAxis(string actionName)
        {
            float value = 0f;
            foreach (Joystick joystick in controllers.Joysticks)
            {
                float v = joystick.GetActionValue(actionName);
                if (System.Math.Abs(v) > System.Math.Abs(value))
                {
                    value = v;
                }
            }
            return value;
        }

        public bool GetButton(string actionName) => GetAxis(actionName) != 0f;

        public partial class ControllerHelper
        {
            private readonly List<Joystick> joysticks = new List<Joystick>();
            public readonly MapHelper maps = new MapHelper();

            public IList<Joystick> Joysticks => joysticks.AsReadOnly();

            public void AddController(Joystick joystick, bool removeFromOtherPlayers)
            {
                if (joystick != null && !joysticks.Contains(joystick))
                {
                    joysticks.Add(joystick);
                }
            }

            public void RemoveController(Joystick joystick) => joysticks.Remove(joystick);

            public partial class MapHelper
            {
                private readonly List<(int controllerId, string category, string layout, ControllerMap map)> maps = new List<(int, string, string, ControllerMap)>();
                private int nextMapId = 1;

                internal IEnumerable<ControllerMap> All => maps.ConvertAll(m => m.map);

                public ControllerMap GetMap(Controller controller, string categoryName, string layoutName)
                {
                    return maps.Find(m => m.controllerId == controller.id && m.category == categoryName && m.layout == layoutName).map;
                }

                public void RemoveMap(ControllerType controllerType, int controllerId, int mapId)
                {
                    maps.RemoveAll(m => m.controllerId == controllerId && m.map.id == mapId);
                }

                public void AddEmptyMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
                {
                    maps.Add((controllerId, categoryName, layoutName, new ControllerMap(nextMapId++, controllerId, categoryName, layoutName)));
                }

                public void ClearMapsForController(ControllerType controllerType, int controllerId, bool userAssignableOnly)
                {
                    maps.RemoveAll(m => m.controllerId == controllerId);
                }

                public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
                {
                    RemoveMapsOf(controllerId, categoryName, layoutName);
                    maps.Add((controllerId, categoryName, layoutName, new ControllerMap(nextMapId++, controllerId, categoryName, layoutName)));
                }

                private void RemoveMapsOf(int controllerId, string categoryName, string layoutName)
                {
                    maps.RemoveAll(m => m.controllerId == controllerId && m.category == categoryName && m.layout == layoutName);
                }

                public void AddMap(Controller controller, ControllerMap map)
                {
                    RemoveMapsOf(controller.id, map.categoryName, map.layoutName);
                    maps.Add((controller.id, map.categoryName, map.layoutName, map));
                }
            }
        }
    }
}
