// Stand-in for imobiledevice-net's iDevice API: no USB device is attached, so every call reports NoDevice; the device
// list too, as when the phone USB service isn't running, unless a test starts it (StandInServiceRunning: the list is
// read, and is empty).
using System.Collections.ObjectModel;

namespace iMobileDevice.iDevice
{
    public enum iDeviceError
    {
        Success = 0,
        InvalidArg = -1,
        UnknownError = -2,
        NoDevice = -3,
        NotEnoughData = -4,
        SslError = -6,
        Timeout = -7
    }

    public static partial class iDeviceErrorExtensions
    {
        public static bool IsError(this iDeviceError value) => value != iDeviceError.Success;

        public static void ThrowOnError(this iDeviceError value)
        {
            if (value.IsError())
            {
                throw new System.InvalidOperationException("iDevice call failed: " + value);
            }
        }
    }

    public partial interface IiDeviceApi
    {
        void idevice_set_debug_callback(iDeviceDebugCallBack callback);
        iDeviceError idevice_get_device_list(out ReadOnlyCollection<string> devices, ref int count);
        iDeviceError idevice_new(out iDeviceHandle device, string udid);
        iDeviceError idevice_connect(iDeviceHandle device, ushort port, out iDeviceConnectionHandle connection);
        iDeviceError idevice_connection_receive(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint receivedBytes);
        iDeviceError idevice_connection_send(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint sentBytes);
    }

    public partial class iDeviceApi : IiDeviceApi
    {
        public static bool StandInServiceRunning;

        static iDeviceApi() => UnityEngine.EngineHost.Resetting += () => StandInServiceRunning = false;

        public void idevice_set_debug_callback(iDeviceDebugCallBack callback)
        {
        }

        public iDeviceError idevice_get_device_list(out ReadOnlyCollection<string> devices, ref int count)
        {
            devices = new ReadOnlyCollection<string>(new string[0]);
            count = 0;
            return StandInServiceRunning ? iDeviceError.Success : iDeviceError.NoDevice;
        }

        public iDeviceError idevice_new(out iDeviceHandle device, string udid)
        {
            device = null;
            return iDeviceError.NoDevice;
        }

        public iDeviceError idevice_connect(iDeviceHandle device, ushort port, out iDeviceConnectionHandle connection)
        {
            connection = null;
            return iDeviceError.NoDevice;
        }

        public iDeviceError idevice_connection_receive(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint receivedBytes)
        {
            receivedBytes = 0;
            return iDeviceError.NoDevice;
        }

        public iDeviceError idevice_connection_send(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint sentBytes)
        {
            sentBytes = 0;
            return iDeviceError.NoDevice;
        }
    }
}
