/*
 * Holds one global snapshot of a gamepad's state in static fields, which the rest of the program
 * reads and writes directly. The fields cover raw sticks, triggers, buttons, D-pad, touchpad,
 * orientation and activity meters, plus paired current and previous hotkey flags. Reset returns
 * the readout values to neutral, and ResetFingerPositionOnController separately restores the
 * default thumb and finger placements. GetPressedKeys turns the current raw values into a list of
 * RestrictedRawKey entries, counting analog axes as pressed once they pass the thresholds below.
 * Because all state is static and the key list is reused, every caller sees and changes the same
 * data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Static class to store controller data in.
/// </summary>
public static class ControllerData
{
    // Thresholds
    public const float HOTKEY_STICK_THRESHOLD = 0.87f;
    /// <summary>
    /// A D-pad axis counts as pressed only at magnitude 0.81 or more, so a diagonal reading such as
    /// (0.707, 0.707) registers neither up nor right.
    /// </summary>
    public const float HOTKEY_DPAD_THRESHOLD = 0.81f;
    /// <summary>
    /// Triggers are checked with &gt;=, so 0.53 counts as pressed and 0.52 does not.
    /// </summary>
    public const float HOTKEY_TRIGGER_THRESHOLD = 0.53f;

    /// <summary>
    /// Shared buffer reused by GetPressedKeys; it is cleared on every call, so an earlier returned
    /// collection, which wraps this same list, shows the new contents after the next call.
    /// </summary>
    private static readonly List<RestrictedRawKey> pressedKeys = new List<RestrictedRawKey>();

    #region Types

    /// <summary>
    /// OnButtons is the first member and so the default value, which means LeftThumb and RightThumb
    /// start as OnButtons even before ResetFingerPositionOnController runs.
    /// </summary>
    public enum ThumbPosition { OnButtons, OnStick, OnOption, OnTouchpad }
	/// <summary>
	/// OnShoulder is the default value for the same reason, so finger fields start on the shoulder.
	/// </summary>
	public enum FingerPosition { OnShoulder, OnTrigger, OnBoth }

    #endregion

    #region Controller readout values

    //Static identifiers
    public static bool ControllerActive;
    /// <summary>
    /// Null until Reset runs, after which both identifiers hold an empty string.
    /// </summary>
    public static string ControllerID;
    public static string ControllerName;

    //Dynamic data
    public static long TimestampMillis;

    /// <summary>
    /// GetPressedKeys reads each component against the stick threshold, with positive y as up and
    /// positive x as right; for example (0.7, 0.7) is below 0.87 on both axes and yields no stick
    /// key.
    /// </summary>
    public static Vector2 LeftStick;
    public static Vector2 RightStick;

    /// <summary>
    /// Only the positive side is compared with the threshold, so a trigger value is expected to
    /// rise from zero when pulled.
    /// </summary>
    public static float LeftTrigger;
    public static float RightTrigger;

    public static bool LeftShoulder;
    public static bool RightShoulder;

    public static bool ButtonUp_Triangle;
    public static bool ButtonDown_Cross;
    public static bool ButtonLeft_Square;
    public static bool ButtonRight_Circle;

    /// <summary>
    /// Checked per component like the sticks, but against the lower D-pad threshold.
    /// </summary>
    public static Vector2 DPad;

    public static bool LeftStickClick;
    public static bool RightStickClick;

    public static bool ButtonOptionLeft;
    public static bool ButtonOptionRight;

    public static bool ButtonHome;

    // DualSense orientation data
    public static bool HasDualSenseData = false;
    /// <summary>
    /// Reset sets this to zero alongside an identity Orientation and a zero OrientationEuler, and
    /// it clears HasDualSenseData.
    /// </summary>
    public static float OrientationResetPercent = 0.0f;
    public static Quaternion Orientation = Quaternion.identity;
    public static Vector3 OrientationEuler = Vector3.zero;

    // Fidget meter data
	public static float ControllerNudge; // A normalized representation of when the user is fidgeting with their controller.
	/// <summary>
	/// Reset sets all three meters to zero.
	/// </summary>
	public static float ControllerActivity_Buttons; // A normalized representation of when the user is hitting the buttons on the controller.
	public static float ControllerActivity_Axes; // A normalized representation of when the user is hitting the joysticks on the controller.

	public static bool ControllerButtonsAnyLeft; // TRUE when any button on the LEFT side of the controller is pressed
	public static bool ControllerButtonsAnyRight; // TRUE when any button on the RIGHT side of the controller is pressed
	/// <summary>
	/// Reset sets both counts to zero and both side flags to false.
	/// </summary>
	public static int ControllerButtonCountLeft; // How many buttons on the left side of the controller are pressed
	public static int ControllerButtonCountRight; // How many buttons on the right side of the controller are pressed
	
	// Finger positions
	public static ThumbPosition LeftThumb, RightThumb;
	/// <summary>
	/// Reset leaves these untouched; only ResetFingerPositionOnController changes them here.
	/// </summary>
	public static FingerPosition LeftFinger,RightFinger;

	// Touchpad / touch data
	public static int TouchCount;
    /// <summary>
    /// The touchpad click maps to its own key in GetPressedKeys, apart from the finger positions.
    /// </summary>
    public static bool ButtonTouchpad;

    /// <summary>
    /// Reset clears both fingers' active flags and positions, but it leaves TouchCount unchanged.
    /// </summary>
    public static bool TouchpadFinger1Active_Left;
    public static Vector2 TouchpadFinger1Pos_Left;
    public static bool TouchpadFinger2Active_Right;
    public static Vector2 TouchpadFinger2Pos_Right;

    #endregion

    #region Parsed hotkey values

    //Parsed values
    public static bool Hotkey_ButtonTriangle;
    /// <summary>
    /// Each hotkey flag has a _Prev companion holding an earlier value; Reset clears none of these
    /// pairs.
    /// </summary>
    public static bool Hotkey_ButtonTriangle_Prev;
    public static bool Hotkey_ButtonCross;
    public static bool Hotkey_ButtonCross_Prev;
    public static bool Hotkey_ButtonSquare;
    public static bool Hotkey_ButtonSquare_Prev;
    public static bool Hotkey_ButtonCircle;
    public static bool Hotkey_ButtonCircle_Prev;

    public static bool Hotkey_LeftShoulder;
    public static bool Hotkey_LeftShoulder_Prev;
    public static bool Hotkey_RightShoulder;
    public static bool Hotkey_RightShoulder_Prev;
    public static bool Hotkey_LeftTrigger;
    public static bool Hotkey_LeftTrigger_Prev;
    public static bool Hotkey_RightTrigger;
    public static bool Hotkey_RightTrigger_Prev;

    public static bool Hotkey_LeftStickClick;
    public static bool Hotkey_LeftStickClick_Prev;
    public static bool Hotkey_RightStickClick;
    public static bool Hotkey_RightStickClick_Prev;

    public static bool Hotkey_ButtonOptionLeft;
    public static bool Hotkey_ButtonOptionLeft_Prev;
    public static bool Hotkey_ButtonOptionRight;
    public static bool Hotkey_ButtonOptionRight_Prev;
    public static bool Hotkey_ButtonHome;
    public static bool Hotkey_ButtonHome_Prev;
    public static bool Hotkey_ButtonTouchpad;
    public static bool Hotkey_ButtonTouchpad_Prev;

    public static bool Hotkey_DpadUp;
    public static bool Hotkey_DpadUp_Prev;
    public static bool Hotkey_DpadDown;
    public static bool Hotkey_DpadDown_Prev;
    public static bool Hotkey_DpadLeft;
    public static bool Hotkey_DpadLeft_Prev;
    public static bool Hotkey_DpadRight;
    public static bool Hotkey_DpadRight_Prev;
    public static bool Hotkey_LeftStickUp;
    public static bool Hotkey_LeftStickUp_Prev;
    public static bool Hotkey_LeftStickDown;
    public static bool Hotkey_LeftStickDown_Prev;
    public static bool Hotkey_LeftStickLeft;
    public static bool Hotkey_LeftStickLeft_Prev;
    public static bool Hotkey_LeftStickRight;
    public static bool Hotkey_LeftStickRight_Prev;
    public static bool Hotkey_RightStickUp;
    public static bool Hotkey_RightStickUp_Prev;
    public static bool Hotkey_RightStickDown;
    public static bool Hotkey_RightStickDown_Prev;
    public static bool Hotkey_RightStickLeft;
    public static bool Hotkey_RightStickLeft_Prev;
    public static bool Hotkey_RightStickRight;
    public static bool Hotkey_RightStickRight_Prev;

    //Touchpad values
    public static bool Hotkey_SwipeLeft;
    /// <summary>
    /// Swipe flags follow the same current and previous pairing, and Reset leaves them set as well.
    /// </summary>
    public static bool Hotkey_SwipeLeft_Prev;
    public static bool Hotkey_SwipeRight;
    public static bool Hotkey_SwipeRight_Prev;
    public static bool Hotkey_SwipeUp;
    public static bool Hotkey_SwipeUp_Prev;
    public static bool Hotkey_SwipeDown;
    public static bool Hotkey_SwipeDown_Prev;

    #endregion

    #region Static methods

    /// <summary>
    /// Reset all the static data.
    /// </summary>
    public static void Reset()
    {
        // Identifiers become empty strings rather than null after a reset.
        ControllerID = string.Empty;
        ControllerName = string.Empty;
        ControllerActive = false;

        // A zero timestamp stays until UpdateTimestamp is called again.
        TimestampMillis = 0;

        LeftStick = Vector2.zero;
        RightStick = Vector2.zero;

        LeftTrigger = 0.0f;
        RightTrigger = 0.0f;

        LeftShoulder = false;
        RightShoulder = false;

        ButtonUp_Triangle = false;
        ButtonDown_Cross = false;
        ButtonLeft_Square = false;
        ButtonRight_Circle = false;

        DPad = Vector2.zero;

        LeftStickClick = false;
        RightStickClick = false;

        ButtonOptionLeft = false;
        ButtonOptionRight = false;

        ButtonHome = false;

        // Fidget meter     
		ControllerNudge = 0; 
		// Activity meters drop to zero here, so any smoothing built on them restarts from rest.
		ControllerActivity_Buttons = 0;
		ControllerActivity_Axes = 0;                
                
		ControllerButtonsAnyLeft = false;
		ControllerButtonsAnyRight = false;
		ControllerButtonCountLeft = 0;
		ControllerButtonCountRight = 0;

        // Touchpad
        ButtonTouchpad = false;

        // Each finger's position is zeroed along with its active flag, so stale coordinates do not
        // outlive a reset.
        TouchpadFinger1Active_Left = false;
        TouchpadFinger1Pos_Left = Vector2.zero;
        TouchpadFinger2Active_Right = false;
        TouchpadFinger2Pos_Right = Vector2.zero;

        // DualSense orientation
        OrientationResetPercent = 0.0f;
        // Identity is the no-rotation quaternion, which matches the zero Euler angles set next.
        Orientation = Quaternion.identity;
        OrientationEuler = Vector3.zero;
        HasDualSenseData = false;
    }

	/// <summary>
	/// Restores thumbs to the buttons and index fingers to the shoulders; callers must invoke it
	/// separately from Reset.
	/// </summary>
	public static void ResetFingerPositionOnController() 
	{
		LeftThumb = ThumbPosition.OnButtons;
		RightThumb = ThumbPosition.OnButtons;
		LeftFinger = FingerPosition.OnShoulder;
		RightFinger = FingerPosition.OnShoulder;
	}

    public static void UpdateTimestamp()
    {
        // Stores the current Unix time in milliseconds as returned by TimeHelper.
        TimestampMillis = TimeHelper.UnixTimestampMilliseconds();
    }

    public static ReadOnlyCollection<RestrictedRawKey> GetPressedKeys()
    {
        // Emptying the shared list first keeps keys from the previous call out of this result.
        pressedKeys.Clear();

        // Each key is tested once per call, and the list keeps the order of these checks: face
        // buttons, D-pad, left stick, right stick, shoulders, triggers, stick clicks, option
        // buttons, home, then touchpad.
        if (ButtonUp_Triangle) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerTriangle);
        if (ButtonDown_Cross) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerCross);
        if (ButtonLeft_Square) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerSquare);
        if (ButtonRight_Circle) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerCircle);

        // The threshold is positive, so opposite directions on one axis cannot both be added, but
        // up and right together can be, for example at DPad (0.9, 0.9).
        if (DPad.y >= HOTKEY_DPAD_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerDpadUp);
        if (DPad.y <= -HOTKEY_DPAD_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerDpadDown);
        if (DPad.x <= -HOTKEY_DPAD_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerDpadLeft);
        if (DPad.x >= HOTKEY_DPAD_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerDpadRight);

        // A stick at (0.0, 0.9) adds only LeftStickUp, since 0.9 >= 0.87 while 0.0 passes neither
        // x test.
        if (LeftStick.y >= HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerLeftStickUp);
        if (LeftStick.y <= -HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerLeftStickDown);
        if (LeftStick.x <= -HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerLeftStickLeft);
        if (LeftStick.x >= HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerLeftStickRight);

        if (RightStick.y >= HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerRightStickUp);
        if (RightStick.y <= -HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerRightStickDown);
        if (RightStick.x <= -HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerRightStickLeft);
        if (RightStick.x >= HOTKEY_STICK_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerRightStickRight);
        
        if (LeftShoulder) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerLeftShoulder);
        if (RightShoulder) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerRightShoulder);

        // Triggers become keys only at 0.53 or more; shoulders below are plain booleans with no
        // threshold.
        if (LeftTrigger >= HOTKEY_TRIGGER_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerLeftTrigger);
        if (RightTrigger >= HOTKEY_TRIGGER_THRESHOLD) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerRightTrigger);

        if (LeftStickClick) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerLeftStickClick);
        if (RightStickClick) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerRightStickClick);

        if (ButtonOptionLeft) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerOptionLeft);
        if (ButtonOptionRight) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerOptionRight);
        
        if (ButtonHome) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerHome);

        if (ButtonTouchpad) ListHelper.AddIfNotContained(pressedKeys, RestrictedRawKey.ControllerTouchpad);

        // The wrapper blocks changes through the returned object but does not copy the list, so
        // callers that need the keys later must copy them before calling again.
        return new ReadOnlyCollection<RestrictedRawKey>(pressedKeys);
    }

    #endregion
}
