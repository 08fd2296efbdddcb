/*
 * Holds a static switch for NVTX range tests; both methods have empty bodies.
 */
using UnityEngine;

public class NVTXTest : MonoBehaviour
{
    public static bool RunTestNVTXRanges = false;

    void Start()
    {
        if (RunTestNVTXRanges && PlatformHelper.IsWindows)
        {
        }
    }

    public void TestNVTXRanges()
    {

    }
}
