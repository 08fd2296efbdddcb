// Stand-in for imobiledevice-net's LibiMobileDevice: the device and lockdown APIs, which find no device.
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;

namespace iMobileDevice
{
    public partial class LibiMobileDevice
    {
        public static LibiMobileDevice Instance { get; } = new LibiMobileDevice();

        public IiDeviceApi iDevice { get; } = new iDeviceApi();

        public ILockdownApi Lockdown { get; } = new LockdownApi();
    }
}
