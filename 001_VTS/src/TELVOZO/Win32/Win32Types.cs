/*
 * Declares Win32 interop shapes: message filter structs and enums, hook and thread-window callback
 * delegates, and the CWPSTRUCT and MSG structs. These structs use the default sequential layout,
 * so their fields must stay in the order written to match what native code reads.
 */
using System;

namespace TELVOZO.Win32
{
    public struct CHANGEFILTERSTRUCT
    {
        public uint cbSize;
        public MessageFilterInfo ExtStatus;
    }

    public struct CWPSTRUCT
    {
        public IntPtr lParam;
        public IntPtr wParam;
        public WM message;
        public IntPtr hwnd;
    }

    public enum ChangeWindowMessageFilterExAction : uint
    {
        Reset = 0,
        Allow = 1,
        Disallow = 2
    }

    public enum ChangeWindowMessageFilterFlags : uint
    {
        Add = 1,
        Remove = 2
    }

    /// <summary>
    /// Any delegate instance handed to native code must stay referenced for as long as native code
    /// may call it.
    /// </summary>
    public delegate bool EnumThreadDelegate(IntPtr Hwnd, IntPtr lParam);

    public delegate IntPtr HookProc(int code, IntPtr wParam, ref MSG lParam);

    public struct MSG
    {
        public IntPtr hwnd;
        public WM message;
        public IntPtr wParam;
        public IntPtr lParam;
        public ushort time;
        public POINT pt;
    }

    public enum MessageFilterInfo : uint
    {
        None = 0,
        AlreadyAllowed = 1,
        AlreadyDisAllowed = 2,
        AllowedHigher = 3
    }
}
