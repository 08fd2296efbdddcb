/*
 * Exposes a native entry point from the Cubism4 library so that a crash can be forced on demand.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CrashTest : MonoBehaviour
{
    [DllImport("Cubism4", EntryPoint = "act_fakeCrashDLL")]
    private static extern void act_fakeCrashDLL();

    private void Update()
    {

    }

    public void TestForceCrash()
    {
        act_fakeCrashDLL();
    }
}
