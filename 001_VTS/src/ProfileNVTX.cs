/*
 * Profiling hooks whose Start and Stop are empty; NVTXActive is the constant false.
 */
using System.Runtime.CompilerServices;

public class ProfileNVTX
{
    public const bool NVTXActive = false;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Start(string message)
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Stop()
    {
    }
}
