/// <summary>
/// Steps of the game controller setup.
/// </summary>
public enum ControllerSetupStep
{
    #pragma warning disable CS1591
    /// <summary>
    /// NoSetup (0) and ReleaseAllButtons (1) come before the button steps.
    /// </summary>
    NoSetup,
    ReleaseAllButtons,
    /// <summary>
    /// From here the names follow ControllerButtons in the same order, so each step is the matching
    /// button's value plus two: Cross goes from 0 to 2, TouchpadClick from 25 to 27.
    /// </summary>
    Cross,
    Circle,
    Square,
    Triangle,
    DPad_Left,
    DPad_Right,
    DPad_Up,
    DPad_Down,
    LeftStick_Left,
    LeftStick_Right,
    LeftStick_Up,
    LeftStick_Down,
    LeftStick_Press,
    RightStick_Left,
    RightStick_Right,
    RightStick_Up,
    RightStick_Down,
    RightStick_Press,
    ShoulderButton_Left,
    Trigger_Left,
    ShoulderButton_Right,
    Trigger_Right,
    CenterButton_Left,
    CenterButton_Right,
    CenterButton_Middle,
    TouchpadClick
}
