/*
 * Lets a desktop user force a full garbage collection with the F1+G+C key chord. The chord has a
 * five-second cooldown, and the code logs how long the collection took and then pushes an
 * on-screen notice.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class GCController : MonoBehaviour
{
    private const string LOG_TAG = "[GCController]";

    /// <summary>
    /// Whether user triggered garbage collection is currently allowed; to prevent abuse/spam.
    /// </summary>
    private static bool userTriggeredGCCurrentlyAllowed = true;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (PlatformHelper.IsDesktop)
        {
            if (Input.GetKey(KeyCode.F1) && Input.GetKey(KeyCode.G) && Input.GetKey(KeyCode.C))
            {
                // The chord fires only on the frame when one of the three keys goes down while all
                // three are held, so holding them triggers it once.
                if (Input.GetKeyDown(KeyCode.G) || Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(KeyCode.F1))
                {
                    if (userTriggeredGCCurrentlyAllowed)
                    {
                        UnityEngine.Debug.Log(LOG_TAG + " User requested full GC.");
                        // The flag is static, so the cooldown is shared by all instances;
                        // allowUserTriggeredGC clears it after 5 s.
                        userTriggeredGCCurrentlyAllowed = false;
                        Invoke(nameof(allowUserTriggeredGC), 5);
                        ForceGarbageCollectionNow(true);
                        InfoPushdown.Instance().Push(InfoPushdownType.CatWoozy, "Executed memory cleanup!");
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(LOG_TAG + " User requested full GC but it's still on cooldown. Try again in a few seconds.");
                    }
                }
            }
        }
    }

    void allowUserTriggeredGC()
    {
        userTriggeredGCCurrentlyAllowed = true;
    }

    void ForceGarbageCollectionNow(bool log)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        if (log)
        {
            UnityEngine.Debug.Log(LOG_TAG + " Forcing GC.Collect().");
        }
        System.GC.Collect();
        // Collecting, waiting for finalizers and collecting again also frees objects that stayed
        // alive only until their finalizers ran.
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
        stopwatch.Stop();
        if (log)
        {
            UnityEngine.Debug.Log($"{LOG_TAG} Done forcing GC.Collect(). Took {stopwatch.Elapsed.TotalSeconds} seconds.");
        }
    }
}
