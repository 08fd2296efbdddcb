// Stand-in for the controller input library's controllers (Rewired.Controller, Joystick): a joystick holds
// the values a test gives its actions, and optional extensions (e.g. a motion/touch pad extension); a controller map
// holds the elements the input mapper mapped to actions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public enum AxisRange
    {
        Full,
        Positive,
        Negative
    }

    public partial class ControllerIdentifier
    {
        public Guid deviceInstanceGuid;
    }

    public partial class Controller
    {
        public int id;
        public string name;
        public bool isConnected = true;
        public ControllerType type;
        public readonly ControllerIdentifier identifier = new ControllerIdentifier();
        private readonly List<object> extensions = new List<object>();

        public Guid deviceInstanceGuid => identifier.deviceInstanceGuid;

        public T GetExtension<T>() where T : class
        {
            foreach (object extension in extensions)
            {
                if (extension is T match)
                {
                    return match;
                }
            }
            return null;
        }

        public void AddExtension(object extension) => extensions.Add(extension);
    }

    public partial class Joystick : Controller
    {
        private readonly Dictionary<string, float> actionValues = new Dictionary<string, float>();
        private float lastTimeAnyAxisActive = float.NegativeInfinity;

        public Joystick(int id, string name, Guid deviceInstanceGuid)
        {
            this.id = id;
            this.name = name;
            type = ControllerType.Joystick;
            identifier.deviceInstanceGuid = deviceInstanceGuid;
        }

        public void SetActionValue(string actionName, float value)
        {
            actionValues[actionName] = value;
            if (value != 0f)
            {
                lastTimeAnyAxisActive = Time.unscaledTime;
            }
        }

        public float GetActionValue(string actionName) => actionValues.TryGetValue(actionName, out float v) ? v : 0f;

        public float GetLastTimeAnyAxisActive() => lastTimeAnyAxisActive;

        // The first element moved in the range, for the input mapper.
        internal string MovedElement(AxisRange range)
        {
            foreach (KeyValuePair<string, float> v in actionValues)
            {
                if (range == AxisRange.Full ? v.Value != 0f : range == AxisRange.Positive ? v.Value > 0f : v.Value < 0f)
                {
                    return v.Key;
                }
            }
            return null;
        }

        public bool GetAnyButton()
        {
            foreach (float v in actionValues.Values)
            {
                if (v != 0f)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public partial class ControllerStatusChangedEventArgs : EventArgs
    {
        public Controller controller { get; }
        public int controllerId => controller.id;
        public string name => controller.name;
        public ControllerType controllerType => controller.type;

        public ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
        }
    }

    public partial class ControllerMap
    {
        public int id { get; }
        public int controllerId { get; }
        public string categoryName { get; }
        public string layoutName { get; }
        public bool enabled = true;
        internal readonly List<(string action, string element, AxisRange range)> elementMaps = new List<(string, string, AxisRange)>();

        public ControllerMap(int id, int controllerId, string categoryName, string layoutName)
        {
            this.id = id;
            this.controllerId = controllerId;
            this.categoryName = categoryName;
            this.layoutName = layoutName;
        }
    }
}
