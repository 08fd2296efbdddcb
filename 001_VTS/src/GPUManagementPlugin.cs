/*
 * Sets or clears a GPU priority through a native plugin, with 7 meaning set and 0 meaning unset.
 * SetPriority(bool) maps the flag to a level, stops on macOS, and passes it to setGPUPriority.
 * That method stops on other non-Windows desktops and under Wine, then calls the native
 * SetPriority(int) and logs its return code. Wine detection runs once, and its result is cached in
 * static fields shared by all instances.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class GPUManagementPlugin : MonoBehaviour
{
    public const string DEBUG_TAG = "[GPUManagementPlugin]";

    private const int priorityToSet = 7;

    // for setting it back to 0
    private const int priorityToUnSet = 0;

    /// <summary>
    /// Holds the cached result of detectWine; it only means something once ranDetection is true.
    /// </summary>
    private static bool wineDetected = false;

    private static bool ranDetection = false;

    public GameObject SetGPUPriorityButton;

    /// <summary>
    /// An int argument binds to this native export, while a bool argument binds to the managed
    /// SetPriority below. setGPUPriority treats a return of 0 as success.
    /// </summary>
    [DllImport("GPUManagementPlugin", EntryPoint = "SetPriority")]
    static extern int SetPriority(int p);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr GetModuleHandle(string lpModuleName);

    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
    private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

    /// <summary>
    /// Returns the constant 7, not the level last applied, so calling SetPriority(false) does not
    /// change this result.
    /// </summary>
    public int GetPriority()
    {
        int priority = priorityToSet;
        return priority;
    }

    public static void SetPriority(bool priority)
    {
        int p = priority ? priorityToSet : priorityToUnSet;
        if (PlatformHelper.IsMac)
        {
            Debug.Log($"{DEBUG_TAG} Skipping, not supported on macOS.");
            return;
        }

        Debug.Log($"{DEBUG_TAG} Will manually set GPU priority to {p}.");
        setGPUPriority(p);
    }

    private static bool detectWine()
    {
        try
        {
            // ranDetection is set before the lookup, so if the lookup throws, later calls return
            // the still-false cached value instead of retrying.
            if (ranDetection)
            {
                return wineDetected;
            }

            ranDetection = true;

            IntPtr ntdllHandle = GetModuleHandle("ntdll.dll");
            IntPtr proc = GetProcAddress(ntdllHandle, "wine_get_version");

            wineDetected = false;

            // A non-zero address means the export exists, and Wine is reported.
            if (!proc.Equals(IntPtr.Zero))
            {
                wineDetected = true;
            }

            return wineDetected;
        }
        catch
        {
            return false;
        }
    }

    private static bool detectNVIDIA()
    {
        if (PlatformHelper.IsWindows)
        {
            string graphicsDeviceName = SystemInfo.graphicsDeviceName;

            if (graphicsDeviceName != null && graphicsDeviceName.ToLowerInvariant().Contains("nvidia"))
            {
                return true;
            }
        }

        return false;
    }

    private static void setGPUPriority(int p)
    {
        // Only desktop platforms other than Windows return here; when IsDesktop is false, the call
        // goes on to the Wine check and the native call.
        if (PlatformHelper.IsDesktop && !PlatformHelper.IsWindows)
        {
            Debug.Log($"{DEBUG_TAG} Will not set GPU priority. Platform not supported.");
            return;
        }

        Debug.Log($"{DEBUG_TAG} Setting GPU priority to {p}.");

        if (detectWine())
        {
            Debug.Log($"{DEBUG_TAG} Skipping GPU priority setup because the app is running on Wine.");
            return;
        }

        Debug.Log($"{DEBUG_TAG} App is running on Windows.");
        int result = SetPriority(p);
        if (result != 0)
        {
            Debug.LogError($"{DEBUG_TAG} Failed to set GPU priority to {p}. Returned error code was {result}. " +
                           "If you run into lag issues (happens with apps like Apex and Phasmo sometimes), " +
                           "try starting VTube Studio as admin so the GPU priority can be automatically set to favor VTube Studio.");
            return;
        }

        Debug.Log($"{DEBUG_TAG} Successfully set GPU priority to {p}. Return code was {result}.");
    }
}
