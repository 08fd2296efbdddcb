using iMobileDevice.Lockdown;

public static class USBConnectionExtensions
{ 
    /// <summary>
    /// Checks if this lockdown error type is the result of (among other possibilities) an untrusted pairing issue with the USB connection.
    /// </summary>
    /// <param name="lockdownError">Error type.</param>
    public static bool IsPairingError(this LockdownError lockdownError)
    {
        // True for pair-record, host-ID and pairing-dialog errors, including a trust prompt still
        // waiting for an answer, so true does not always mean pairing was refused. Every other
        // error value returns false.
        return
            lockdownError == LockdownError.InvalidPairRecord ||
            lockdownError == LockdownError.MissingPairRecord ||
            lockdownError == LockdownError.PairingDialogResponsePending ||
            lockdownError == LockdownError.PairingFailed ||
            lockdownError == LockdownError.PairingProhibitedOverThisConnection ||
            lockdownError == LockdownError.SavePairRecordFailed ||
            lockdownError == LockdownError.UserDeniedPairing ||
            lockdownError == LockdownError.InvalidHostID ||
            lockdownError == LockdownError.MissingHostID;
    }
}
