/// <summary>
/// Buttons and stick directions of a game controller.
/// </summary>
public enum ControllerButtons
{
    #pragma warning disable CS1591
    /// <summary>
    /// Cross is 0 and TouchpadClick is 25; each stick has four direction members plus a separate
    /// press member.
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
