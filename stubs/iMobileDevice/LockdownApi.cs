// Stand-in for imobiledevice-net's Lockdown API: with no device every call fails.
using iMobileDevice.iDevice;

namespace iMobileDevice.Lockdown
{
    public enum LockdownError
    {
        Success = 0,
        InvalidArg = -1,
        InvalidConf = -2,
        PlistError = -3,
        PairingFailed = -4,
        SslError = -5,
        DictError = -6,
        ReceiveTimeout = -7,
        MuxError = -8,
        NoRunningSession = -9,
        InvalidResponse = -10,
        MissingKey = -11,
        MissingValue = -12,
        GetProhibited = -13,
        SetProhibited = -14,
        RemoveProhibited = -15,
        ImmutableValue = -16,
        PasswordProtected = -17,
        UserDeniedPairing = -18,
        PairingDialogResponsePending = -19,
        MissingHostID = -20,
        InvalidHostID = -21,
        SessionActive = -22,
        SessionInactive = -23,
        MissingSessionID = -24,
        InvalidSessionID = -25,
        MissingService = -26,
        InvalidService = -27,
        ServiceLimit = -28,
        MissingPairRecord = -29,
        SavePairRecordFailed = -30,
        InvalidPairRecord = -31,
        InvalidActivationRecord = -32,
        MissingActivationRecord = -33,
        ServiceProhibited = -34,
        EscrowLocked = -35,
        PairingProhibitedOverThisConnection = -36,
        FmipProtected = -37,
        McProtected = -38,
        McChallengeRequired = -39,
        UnknownError = -256
    }

    public static partial class LockdownErrorExtensions
    {
        public static bool IsError(this LockdownError value) => value != LockdownError.Success;
    }

    public partial interface ILockdownApi
    {
        LockdownError lockdownd_client_new_with_handshake(iDeviceHandle device, out LockdownClientHandle client, string label);
        LockdownError lockdownd_get_device_name(LockdownClientHandle client, out string deviceName);
    }

    public partial class LockdownApi : ILockdownApi
    {
        public LockdownError lockdownd_client_new_with_handshake(iDeviceHandle device, out LockdownClientHandle client, string label)
        {
            client = null;
            return LockdownError.MuxError;
        }

        public LockdownError lockdownd_get_device_name(LockdownClientHandle client, out string deviceName)
        {
            deviceName = null;
            return LockdownError.MuxError;
        }
    }
}
