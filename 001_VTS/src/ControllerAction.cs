    /*
     * Maps each button of the ControllerButtons enum to a fixed action-name string, so other code
     * can look up a button's name through ButtonNames or use the constants directly. The
     * dictionary is built once, when the class is first used, and holds one entry per listed
     * button. A button that is not listed has no entry: indexing the dictionary with it throws
     * KeyNotFoundException, while TryGetValue returns false.
     */
    using System.Collections.Generic;

    public static class ControllerAction
    {
        /// <summary>
        /// Built from the const strings declared further down; const values are fixed at compile
        /// time, so their place below this initializer does not matter. Each stick appears only
        /// through its Left and Up members, which map to the X and Y axis names, so stick lookups
        /// must use those two members. The field is public and not readonly, so other code can add,
        /// change or replace entries at run time.
        /// </summary>
        public static Dictionary<ControllerButtons, string> ButtonNames = new Dictionary<ControllerButtons, string>()
        {
            { ControllerButtons.Cross, Action_ButtonX },
            { ControllerButtons.Circle, Action_ButtonCircle },
            { ControllerButtons.Square, Action_ButtonSquare },
            { ControllerButtons.Triangle, Action_ButtonTriangle },

            { ControllerButtons.DPad_Left, Action_DPadLeft },
            { ControllerButtons.DPad_Right, Action_DPadRight },
            { ControllerButtons.DPad_Up, Action_DPadUp },
            { ControllerButtons.DPad_Down, Action_DPadDown },

            { ControllerButtons.LeftStick_Left, Action_LeftStickX },
            { ControllerButtons.LeftStick_Up, Action_LeftStickY },
            { ControllerButtons.LeftStick_Press, Action_LeftStickPress },
            { ControllerButtons.RightStick_Left, Action_RightStickX },
            { ControllerButtons.RightStick_Up, Action_RightStickY },
            { ControllerButtons.RightStick_Press, Action_RightStickPress },

            { ControllerButtons.ShoulderButton_Left, Action_BumperLeft },
            { ControllerButtons.Trigger_Left, Action_TriggerLeft },
            { ControllerButtons.ShoulderButton_Right, Action_BumperRight },
            { ControllerButtons.Trigger_Right, Action_TriggerRight},

            { ControllerButtons.CenterButton_Left, Action_OptionLeft },
            { ControllerButtons.CenterButton_Right, Action_OptionRight },
            { ControllerButtons.CenterButton_Middle, Action_OptionCenter },
            { ControllerButtons.TouchpadClick, Action_TouchpadClick },
        };

        /// <summary>
        /// These values are the strings stored in ButtonNames. Code elsewhere must compare against
        /// the values, which do not always repeat the constant name: for example,
        /// Action_LeftStickPress holds StickPressLeft.
        /// </summary>
        public const string Action_ButtonX = "ButtonX";
        public const string Action_ButtonCircle = "ButtonCircle";
        public const string Action_ButtonSquare = "ButtonSquare";
        public const string Action_ButtonTriangle = "ButtonTriangle";

        public const string Action_DPadLeft = "DPadLeft";
        public const string Action_DPadRight = "DPadRight";
        public const string Action_DPadUp = "DPadUp";
        public const string Action_DPadDown = "DPadDown";

        public const string Action_LeftStickX = "LeftStickX";
        public const string Action_LeftStickY = "LeftStickY";
        public const string Action_LeftStickPress = "StickPressLeft";
        public const string Action_RightStickX = "RightStickX";
        public const string Action_RightStickY = "RightStickY";
        public const string Action_RightStickPress = "StickPressRight";

        public const string Action_BumperLeft = "BumperLeft";
        public const string Action_TriggerLeft = "TriggerLeft";
        public const string Action_BumperRight = "BumperRight";
        public const string Action_TriggerRight = "TriggerRight";

        public const string Action_OptionLeft = "OptionLeft";
        public const string Action_OptionRight = "OptionRight";
        public const string Action_OptionCenter = "OptionCenter";

        public const string Action_TouchpadClick = "TouchpadClick";
    }
