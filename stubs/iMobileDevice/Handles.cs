// Stand-in for imobiledevice-net's native handles (device, connection, lockdown client); none is ever opened here.
using System;

namespace iMobileDevice
{
    public abstract partial class NativeHandle : IDisposable
    {
        public bool IsInvalid => true;

        public bool IsClosed { get; private set; }

        public void Dispose()
        {
            IsClosed = true;
        }
    }
}

namespace iMobileDevice.iDevice
{
    public partial class iDeviceHandle : NativeHandle { }

    public partial class iDeviceConnectionHandle : NativeHandle { }

    public delegate void iDeviceDebugCallBack(IntPtr message);
}

namespace iMobileDevice.Lockdown
{
    public partial class LockdownClientHandle : NativeHandle { }
}

namespace iMobileDevice.Plist
{
    public partial class PlistHandle : NativeHandle { }
}

namespace iMobileDevice.UsbmuxdProxy
{
    public enum UsbmuxdProxyError
    {
        Success = 0
    }
}
