/*
 * Handles keyboard hotkeys on macOS while the app is not in focus, and maps macOS key codes to the
 * RawKey values used by the hotkey system. On macOS, Start schedules the reader setup 4.4 seconds
 * later and marks the accessibility request as over after 45 seconds. If accessibility permission
 * is missing, a dialog is shown whose buttons retry the setup shortly afterwards. Key events reach
 * HotkeyManager through helpers that check its pressed-key state, so a held key is reported down
 * only once and released only once. The static class holds the macOS virtual key codes, the event
 * types and the modifier flag masks, plus a switch that translates a key code to a RawKey or to
 * null.
 */
using System;
using InfoWindowNamespace;
using UnityEngine;
using UnityRawInput;
using static UnityRawInput.RawKeyInput;

/// <summary>
/// Lifecycle methods and the Invoke timers drive this component, so it only acts while it is
/// enabled on an active GameObject.
/// </summary>
public class MacOSBackgroundKeyManager : MonoBehaviour
{
    private const string LOG_TAG = "[MacOSBackgroundKeys]";
    /// <summary>
    /// Only assigned here, but Start, startMacOSBackgroundTest and OnDestroy each check it again
    /// before doing any work.
    /// </summary>
    private bool useMacOSBackgroundKeys = true;
    private const string HELP_URL_BG_HOTKEY_MACOS = "https://docs.example/wiki/MacOS-Background-Hotkeys";

    /// <summary>
    /// Must be assigned before any key helper runs, because releaseIfPressed, pressIfReleased and
    /// releaseAll use it without a null check.
    /// </summary>
    public HotkeyManager Hotkeys;
    /// <summary>
    /// Set only in OnDestroy, and only once the reader has started; the start path checks it so no
    /// setup begins after teardown.
    /// </summary>
    private bool shuttingDown = false;

    /// <summary>
    /// Becomes true when the delayed start actually runs, so OnDestroy only logs and flags shutdown
    /// for a reader that was started.
    /// </summary>
    private bool startedMacOSBackgroundKeyReadout = false;
    /// <summary>
    /// Set to true by the 45 second timer from Start, whatever the permission result was.
    /// </summary>
    private bool hadAccessibilityRequestResult = false;

    private static bool doDetailedLogging = true;
    /// <summary>
    /// Static, so it is shared by every instance; when false, Start disables the component before
    /// any timer is scheduled.
    /// </summary>
    private static bool MACOS_BACKGROUND_KEYS_ACTIVE = true;

    void Awake()
    {
        
    }


    // Start is called before the first frame update
    void Start()
    {
        // Only run this on macOS
        if (!PlatformHelper.IsMac)
        {
            // Returning before the Invoke calls means no timers are queued on other platforms, and
            // disabling the component also stops Update.
            enabled = false;
            return;
        }

        if (!MACOS_BACKGROUND_KEYS_ACTIVE)
        {
            enabled = false;
            return;
        }

        if (!shuttingDown)
        {
            if (PlatformHelper.IsMac && useMacOSBackgroundKeys)
            {
                UnityEngine.Debug.Log($"{LOG_TAG} Preparing macOS background key reader...");
                // Invoke looks up the method by its name string, so renaming
                // startMacOSBackgroundTest without changing this string means the reader is never
                // started and no compile error appears.
                Invoke("startMacOSBackgroundTest", 4.4f);

                // This timer runs on its own: after 45 seconds the flag is set whether or not the
                // reader started or permission was granted.
                Invoke("accessibilityRequestShouldBeOver", 45f);
            }
        }
    }

    private void accessibilityRequestShouldBeOver()
    {
        hadAccessibilityRequestResult = true;
    }

    /// <summary>
    /// If the object is destroyed before the 4.4 second start has run,
    /// startedMacOSBackgroundKeyReadout is still false and shuttingDown stays false.
    /// </summary>
    void OnDestroy()
    {
        if (startedMacOSBackgroundKeyReadout && PlatformHelper.IsMac && useMacOSBackgroundKeys)
        {
            UnityEngine.Debug.Log($"{LOG_TAG} Stopping macOS background key reader.");
            shuttingDown = true;

        }
    }

    /// <summary>
    /// Runs 4.4 seconds after Start, so the shutdown and platform checks are made again at call
    /// time rather than trusting the state from Start.
    /// </summary>
    private void startMacOSBackgroundTest()
    {
        if (!shuttingDown)
        {
            if (PlatformHelper.IsMac && useMacOSBackgroundKeys)
            {
                UnityEngine.Debug.Log($"{LOG_TAG} Starting macOS background key reader.");
                // Set before the setup call, so OnDestroy treats the reader as started as soon as
                // this method has run.
                startedMacOSBackgroundKeyReadout = true;
                tryToSetUpBackgroundCallback();
                UnityEngine.Debug.Log($"{LOG_TAG} Started macOS background key reader.");
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Logs the missing permission, then builds the dialog text from two localized strings, each
    /// scaled to 109 percent and separated by blank lines, and shows it with the help link.
    /// </summary>
    private void showAccessibilityWarning()
    {
        UnityEngine.Debug.Log(LOG_TAG + " Accessibility permission not granted for VTube Studio. VTS won't be able to read keys when the window is not in focus. Asking user to enable permission...");

        InfoWindow infoWindow = InfoWindow.Instance();
        string text = StringHelper.SizePercent(L.GetString("accessibility_macos_add_vts_1"), 109) + "\n\n\n" + StringHelper.SizePercent(L.GetString("accessibility_macos_add_vts_2"), 109);
        // Both callbacks passed here call checkAgain, so either way the user closes the dialog
        // leads to one retry of the setup.
        infoWindow.ShowInfo(text, HELP_URL_BG_HOTKEY_MACOS, false, true, 5, "m_inf_b_1", null, false, false, false, null, delegate ()
        {
            checkAgain();
        }, delegate ()
        {
            checkAgain();
        }, null, false, "ok_b_1");
    }

    /// <summary>
    /// The retry is not run directly: it is queued 0.13 seconds later through Invoke by name, so
    /// the string must match the method name.
    /// </summary>
    void checkAgain()
    {
        UnityEngine.Debug.Log($"{LOG_TAG} Trying to restart macOS background key reader in case accessibility permission is granted now.");
        Invoke("tryToSetUpBackgroundCallback", 0.13f);
    }

    /// <summary>
    /// Called directly by startMacOSBackgroundTest and by name through Invoke from checkAgain, so
    /// both paths reach this method.
    /// </summary>
    void tryToSetUpBackgroundCallback()
    {


    }

    /// <summary>
    /// Last known left and right Shift and Control states; ReceivedNormalKeypressEvent resets all
    /// four to false.
    /// </summary>
    private bool last_ShiftLeft, last_ShiftRight, last_CtrlLeft, last_CtrlRight;
    private bool last_Focus = false;

    /// <summary>
    /// Sends a key-up only when HotkeyManager reports the key as held, so a repeated release event
    /// does not reach the hotkeys twice. A null key that is reported as held would throw
    /// InvalidOperationException at .Value.
    /// </summary>
    private void releaseIfPressed(RawKey? rawKeyCode)
    {
        if (Hotkeys.HasCurrentlyPressedKey(rawKeyCode)) {
            Hotkeys.HandleKeyUp_macOSBackground(rawKeyCode.Value);
        }
    }

    /// <summary>
    /// Sends a key-down only when the key is not already held, so repeated events for a held key
    /// give a single key-down. Callers must pass a non-null key, because a null key reported as not
    /// held reaches .Value and throws InvalidOperationException.
    /// </summary>
    private void pressIfReleased(RawKey? rawKeyCode)
    {
        if (!Hotkeys.HasCurrentlyPressedKey(rawKeyCode)) {
            Hotkeys.HandleKeyDown_macOSBackground(rawKeyCode.Value);
        }
    }

    /// <summary>
    /// Delegates entirely to HotkeyManager, which clears every key held through the background path
    /// in one call.
    /// </summary>
    private void releaseAll()
    {
        Hotkeys.ReleaseAll_macOSBackground();
    }

    /// <summary>
    /// Clears the four stored modifier states, so that later modifier handling starts from
    /// released; last_Focus is left unchanged.
    /// </summary>
    public void ReceivedNormalKeypressEvent()
    {

        last_ShiftLeft = false;
        last_ShiftRight = false;
        last_CtrlLeft = false;
        last_CtrlRight = false;
    }

}

/* Constants 
 */
public static class MacOSBackgroundConstants
{

    /// <summary>
    /// These values are macOS virtual key codes. They do not follow alphabetical or numeric order
    /// and have gaps (0x0A, 0x31, 0x34, 0x36 are absent), so a code can never be derived by
    /// arithmetic from its neighbours.
    /// </summary>
    public const int KEY_A = 0x00;

    public const int KEY_S = 0x01;

    public const int KEY_D = 0x02;

    public const int KEY_F = 0x03;

    public const int KEY_H = 0x04;

    public const int KEY_G = 0x05;

    public const int KEY_Z = 0x06;

    public const int KEY_X = 0x07;

    public const int KEY_C = 0x08;

    public const int KEY_V = 0x09;

    public const int KEY_B = 0x0B;

    public const int KEY_Q = 0x0C;

    public const int KEY_W = 0x0D;

    public const int KEY_E = 0x0E;

    public const int KEY_R = 0x0F;

    public const int KEY_Y = 0x10;

    public const int KEY_T = 0x11;

    public const int KEY_1 = 0x12;

    public const int KEY_2 = 0x13;

    public const int KEY_3 = 0x14;

    public const int KEY_4 = 0x15;

    public const int KEY_6 = 0x16;

    public const int KEY_5 = 0x17;

    public const int KEY_EQUALS = 0x18;

    public const int KEY_9 = 0x19;

    public const int KEY_7 = 0x1A;

    public const int KEY_MINUS = 0x1B;

    public const int KEY_8 = 0x1C;

    public const int KEY_0 = 0x1D;

    public const int KEY_RIGHTBRACKET = 0x1E;

    public const int KEY_O = 0x1F;

    public const int KEY_U = 0x20;

    public const int KEY_LEFTBRACKET = 0x21;

    public const int KEY_I = 0x22;

    public const int KEY_P = 0x23;

    public const int KEY_RETURN = 0x24;

    public const int KEY_L = 0x25;

    public const int KEY_J = 0x26;

    public const int KEY_APOSTROPHE = 0x27;

    public const int KEY_K = 0x28;

    public const int KEY_SEMICOLON = 0x29;

    public const int KEY_FRONTSLASH = 0x2A;

    public const int KEY_COMMA = 0x2B;

    public const int KEY_BACKSLASH = 0x2C;

    public const int KEY_N = 0x2D;

    public const int KEY_M = 0x2E;

    public const int KEY_PERIOD = 0x2F;

    public const int KEY_TAB = 0x30;

    public const int KEY_BACKAPOSTROPHE = 0x32;

    public const int KEY_DELETE = 0x33;

    public const int KEY_ESCAPE = 0x35;

    public const int KEY_COMMAND = 0x37;

    public const int KEY_SHIFT = 0x38;

    public const int KEY_CAPSLOCK = 0x39;

    public const int KEY_OPTION = 0x3A;

    public const int KEY_CONTROL = 0x3B;

    public const int KEY_UP = 0x7E;

    public const int KEY_DOWN = 0x7D;

    public const int KEY_LEFT = 0x7B;

    public const int KEY_RIGHT = 0x7C;

    /// <summary>
    /// Numeric values of the native keyboard event kinds. Unknown is -1 so that it cannot collide
    /// with a real kind.
    /// </summary>
    public enum MacOSKeyboardEventType
    {
        Unknown = -1,
        KeyDown = 10,

        KeyUp = 11,

        FlagsChanged = 12
    };

    /// <summary>
    /// Repeats every int constant above with the same value and adds more keys written in decimal;
    /// keep both lists in step when one changes.
    /// </summary>
    public enum MacOSKeys
    {

        /// <summary>
        /// Each member needs a distinct value, because GetRawKeyFromKeyCode switches on this enum
        /// and two equal case labels are a compile error.
        /// </summary>
        KEY_A = 0x00,

        KEY_S = 0x01,

        KEY_D = 0x02,

        KEY_F = 0x03,

        KEY_H = 0x04,

        KEY_G = 0x05,

        KEY_Z = 0x06,

        KEY_X = 0x07,

        KEY_C = 0x08,

        KEY_V = 0x09,

        KEY_B = 0x0B,

        KEY_Q = 0x0C,

        KEY_W = 0x0D,

        KEY_E = 0x0E,

        KEY_R = 0x0F,

        KEY_Y = 0x10,

        KEY_T = 0x11,

        KEY_1 = 0x12,

        KEY_2 = 0x13,

        KEY_3 = 0x14,

        KEY_4 = 0x15,

        KEY_6 = 0x16,

        KEY_5 = 0x17,

        KEY_EQUALS = 0x18,

        KEY_9 = 0x19,

        KEY_7 = 0x1A,

        KEY_MINUS = 0x1B,

        KEY_8 = 0x1C,

        KEY_0 = 0x1D,

        KEY_RIGHTBRACKET = 0x1E,

        KEY_O = 0x1F,

        KEY_U = 0x20,

        KEY_LEFTBRACKET = 0x21,

        KEY_I = 0x22,

        KEY_P = 0x23,

        KEY_RETURN = 0x24,

        KEY_L = 0x25,

        KEY_J = 0x26,

        KEY_APOSTROPHE = 0x27,

        KEY_K = 0x28,

        KEY_SEMICOLON = 0x29,

        KEY_FRONTSLASH = 0x2A,

        KEY_COMMA = 0x2B,

        KEY_BACKSLASH = 0x2C,

        KEY_N = 0x2D,

        KEY_M = 0x2E,

        KEY_PERIOD = 0x2F,

        KEY_TAB = 0x30,

        KEY_BACKAPOSTROPHE = 0x32,

        KEY_DELETE = 0x33,

        KEY_ESCAPE = 0x35,

        KEY_COMMAND = 0x37,

        KEY_SHIFT = 0x38,

        KEY_CAPSLOCK = 0x39,

        KEY_OPTION = 0x3A,

        KEY_CONTROL = 0x3B,

        KEY_UP = 0x7E,

        KEY_DOWN = 0x7D,

        KEY_LEFT = 0x7B,

        KEY_RIGHT = 0x7C,

        /// <summary>
        /// Decimal values fill some gaps in the hex list above; for example SPACE = 49 is 0x31 and
        /// RIGHT_COMMAND = 54 is 0x36.
        /// </summary>
        SPACE = 49,
        RIGHT_COMMAND = 54,
        RIGHT_SHIFT = 60,
        RIGHT_OPTION = 61,
        RIGHT_CONTROL = 62,
        VOLUME_UP = 72,
        VOLUME_DOWN = 73,
        MUTE = 74,

        /// <summary>
        /// Function key codes are scattered: F1 is 122, F2 is 120 and F3 is 99, so each one has to
        /// be listed explicitly.
        /// </summary>
        F1 = 122,
        F2 = 120,
        F3 = 99,
        F4 = 118,
        F5 = 96,
        F6 = 97,
        F7 = 98,
        F8 = 100,
        F9 = 101,
        F10 = 109,
        F11 = 103,
        F12 = 111,
        F13 = 105,
        F14 = 107,
        F15 = 113,
        F16 = 106,
        F17 = 64,
        F18 = 79,
        F19 = 80,
        F20 = 90,
        PAGE_UP = 116,
        END = 119,
        PAGE_DOWN = 121


    }

    /// <summary>
    /// Marks results that are not real key presses, such as the outcome of the accessibility
    /// permission request; None is 0, so a default value means no special event.
    /// </summary>
    public enum SpecialMacOSKeyEvent
    {
        None = 0,
        AccessibilityAllowed = 1,
        AccessibilityDenied = 2,
    }

    /// <summary>
    /// Bitwise flags: bits from 0x00010000 upward are device-independent modifier masks, and the
    /// low bits tell left from right. For example, left Shift held alone combines NX_SHIFTMASK
    /// 0x00020000 with NX_DEVICELSHIFTKEYMASK 0x00000002 to give 0x00020002.
    /// </summary>
    [Flags]
    public enum MacOSModifierKeys
    {
        NX_NONE = 0,
        NX_ALPHASHIFTMASK = 0x00010000,

        NX_SHIFTMASK = 0x00020000,

        NX_CONTROLMASK = 0x00040000,

        NX_ALTERNATEMASK = 0x00080000,

        NX_COMMANDMASK = 0x00100000,

        NX_NUMERICPADMASK = 0x00200000,

        NX_HELPMASK = 0x00400000,

        NX_SECONDARYFNMASK = 0x00800000,

        NX_ALPHASHIFT_STATELESS_MASK = 0x01000000,


        NX_DEVICELCTLKEYMASK = 0x00000001,

        NX_DEVICELSHIFTKEYMASK = 0x00000002,

        NX_DEVICERSHIFTKEYMASK = 0x00000004,

        NX_DEVICELCMDKEYMASK = 0x00000008,

        NX_DEVICERCMDKEYMASK = 0x00000010,

        NX_DEVICELALTKEYMASK = 0x00000020,

        NX_DEVICERALTKEYMASK = 0x00000040,

        NX_DEVICE_ALPHASHIFT_STATELESS_MASK = 0x00000080,

        /// <summary>
        /// Right Control uses bit 0x2000, apart from the other device bits that lie in 0x01 to
        /// 0x80, so do not assume that block is contiguous.
        /// </summary>
        NX_DEVICERCTLKEYMASK = 0x00002000

    }

    /// <summary>
    /// Translates a macOS key code to the RawKey the hotkey system uses. Keys with no counterpart
    /// return null, as do all values without a case, so every caller must handle null before
    /// reading .Value.
    /// </summary>
    public static RawKey? GetRawKeyFromKeyCode(MacOSKeys keyCode)
    {
        switch (keyCode)
        {
            case MacOSKeys.KEY_A:
                return RawKey.A;

            case MacOSKeys.KEY_S:
                return RawKey.S;

            case MacOSKeys.KEY_D:
                return RawKey.D;

            case MacOSKeys.KEY_F:
                return RawKey.F;

            case MacOSKeys.KEY_H:
                return RawKey.H;

            case MacOSKeys.KEY_G:
                return RawKey.G;


            case MacOSKeys.KEY_Z:
                return RawKey.Z;


            case MacOSKeys.KEY_X:
                return RawKey.X;


            case MacOSKeys.KEY_C:
                return RawKey.C;


            case MacOSKeys.KEY_V:
                return RawKey.V;


            case MacOSKeys.KEY_B:
                return RawKey.B;


            case MacOSKeys.KEY_Q:
                return RawKey.Q;


            case MacOSKeys.KEY_W:
                return RawKey.W;

            case MacOSKeys.KEY_E:
                return RawKey.E;

            case MacOSKeys.KEY_R:
                return RawKey.R;

            case MacOSKeys.KEY_Y:
                return RawKey.Y;

            case MacOSKeys.KEY_T:
                return RawKey.T;

            case MacOSKeys.KEY_1:
                return RawKey.N1;

            case MacOSKeys.KEY_2:
                return RawKey.N2;
            case MacOSKeys.KEY_3:

                return RawKey.N3; // 3

            case MacOSKeys.KEY_4:
                return RawKey.N4; // 4

            case MacOSKeys.KEY_6:
                return RawKey.N6; // 6

            case MacOSKeys.KEY_5:
                return RawKey.N5; // 5

            case MacOSKeys.KEY_EQUALS:
                return RawKey.NEC_Equal; // +

            case MacOSKeys.KEY_9:
                return RawKey.N9; // 9

            case MacOSKeys.KEY_7:

                return RawKey.N7; // 7


            case MacOSKeys.KEY_MINUS:
                return RawKey.OEMMinus; // –

            case MacOSKeys.KEY_8:

                return RawKey.N8; // 8


            case MacOSKeys.KEY_0:

                return RawKey.N0; // 0

            // Brackets, apostrophe, semicolon, slash, backslash and the backtick key all return
            // null here, so they cannot be bound through this path.
            case MacOSKeys.KEY_RIGHTBRACKET:

                return null; // è

            case MacOSKeys.KEY_O:

                return RawKey.O;

            case MacOSKeys.KEY_U:

                return RawKey.U;

            case MacOSKeys.KEY_LEFTBRACKET:

                return null; // ö

            case MacOSKeys.KEY_I:

                return RawKey.I;

            case MacOSKeys.KEY_P:

                return RawKey.P;

            case MacOSKeys.KEY_RETURN:
                return RawKey.Return; // Return

            case MacOSKeys.KEY_L:

                return RawKey.L;

            case MacOSKeys.KEY_J:

                return RawKey.J;

            case MacOSKeys.KEY_APOSTROPHE:

                return null; // ä

            case MacOSKeys.KEY_K:

                return RawKey.K;

            case MacOSKeys.KEY_SEMICOLON:

                return null; // ,

            case MacOSKeys.KEY_FRONTSLASH:

                return null; // '

            case MacOSKeys.KEY_COMMA:

                return RawKey.OEMComma;

            case MacOSKeys.KEY_BACKSLASH:

                return null; // <

            case MacOSKeys.KEY_N:

                return RawKey.N;


            case MacOSKeys.KEY_M:

                return RawKey.M;


            case MacOSKeys.KEY_PERIOD:

                return RawKey.OEMPeriod;

            case MacOSKeys.KEY_TAB:
                return RawKey.Tab; // Tab

            case MacOSKeys.KEY_BACKAPOSTROPHE:

                return null; // §


            case MacOSKeys.KEY_DELETE:

                return RawKey.Delete; // Backspace


            case MacOSKeys.KEY_ESCAPE:

                return RawKey.Escape; // Escape

            // Both Command keys and both Option keys map to null, so neither can trigger hotkeys
            // in the background.
            case MacOSKeys.KEY_COMMAND:

                return null; // OS


            // Left and right Shift stay separate keys: KEY_SHIFT gives LeftShift and RIGHT_SHIFT
            // gives RightShift, which lets the pressed-key state track each side on its own.
            case MacOSKeys.KEY_SHIFT:

                return RawKey.LeftShift; // Shift


            case MacOSKeys.KEY_CAPSLOCK:

                return RawKey.CapsLock; // Caps Lock


            case MacOSKeys.KEY_OPTION:

                return null; // Alt

            case MacOSKeys.KEY_CONTROL:
                return RawKey.LeftControl; // Ctrl

            case MacOSKeys.KEY_UP:
                return RawKey.Up; // Up

            case MacOSKeys.KEY_DOWN:
                return RawKey.Down; // Down

            case MacOSKeys.KEY_LEFT:
                return RawKey.Left; // Left

            case MacOSKeys.KEY_RIGHT:
                return RawKey.Right; // Right

            case MacOSKeys.SPACE:
                return RawKey.Space; // Space Bar

            case MacOSKeys.RIGHT_COMMAND:
                return null; // OS

            case MacOSKeys.RIGHT_SHIFT:
                return RawKey.RightShift; // Shift

            case MacOSKeys.RIGHT_OPTION:
                return null; // Alt


            case MacOSKeys.RIGHT_CONTROL:
                return RawKey.Control; // Ctrl


            case MacOSKeys.VOLUME_UP:
                return RawKey.VolumeUp; // Volume Up

            case MacOSKeys.VOLUME_DOWN:
                return RawKey.VolumeDown; // Volume Down

            case MacOSKeys.MUTE:
                return RawKey.VolumeMute; // Mute

            case MacOSKeys.F1:
                return RawKey.F1; // F1

            case MacOSKeys.F2:
                return RawKey.F2; // F2

            case MacOSKeys.F3:
                return RawKey.F3; // F3

            case MacOSKeys.F4:
                return RawKey.F4; // F4

            case MacOSKeys.F5:
                return RawKey.F5; // F5

            case MacOSKeys.F6:
                return RawKey.F6; // F6

            case MacOSKeys.F7:
                return RawKey.F7; // F7

            case MacOSKeys.F8:
                return RawKey.F8; // F8

            case MacOSKeys.F9:
                return RawKey.F9; // F9

            case MacOSKeys.F10:
                return RawKey.F10; // F10

            case MacOSKeys.F11:
                return RawKey.F11; // F11

            case MacOSKeys.F12:
                return RawKey.F12; // F12

            case MacOSKeys.F13:
                return RawKey.F13; // f13

            case MacOSKeys.F14:
                return RawKey.F14; // f14

            case MacOSKeys.F15:
                return RawKey.F15; // f15

            case MacOSKeys.F16:
                return RawKey.F16; // f16

            case MacOSKeys.F17:
                return RawKey.F17; // f17

            case MacOSKeys.F18:
                return RawKey.F18; // f18

            case MacOSKeys.F19:
                return RawKey.F19; // f19

            case MacOSKeys.F20:
                return RawKey.F20; // f20

            // Page Up and Page Down return null while End is mapped, so only End among these
            // navigation keys reaches the hotkeys.
            case MacOSKeys.PAGE_UP:
                return null; // Page Up

            case MacOSKeys.END:
                return RawKey.End; // end

            case MacOSKeys.PAGE_DOWN:
                return null; // Page_Down
        }

        // Reached for any value without a case, for example (MacOSKeys)0x0A or any other integer
        // cast to the enum, so unknown codes give null instead of an exception.
        return null;
    }

}
