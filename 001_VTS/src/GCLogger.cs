using System.Collections.Concurrent;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Logs the time between garbage collections. A finalizer enqueues a timestamp on each collection,
/// and Update drains the queue on the main thread.
/// </summary>
public class GCLogger : MonoBehaviour
{
    private const string LOG_TAG = "[GCWatcher]";

    // This queue now holds the time when a GC occurred
    private static readonly ConcurrentQueue<long> gcTimes = new ConcurrentQueue<long>();
    private static readonly Stopwatch stopwatch = Stopwatch.StartNew();
    private static long lastGCtime = -1;
    class GCWatcher
    {
        // Finalizer that is called on garbage collection
        ~GCWatcher()
        {
            // Store the time of the GC event in milliseconds
            gcTimes.Enqueue(stopwatch.ElapsedMilliseconds);
            // Re-create the watcher to catch future collections
            new GCWatcher();
        }
    }

    void Start()
    {
        // The object has no references, so it becomes garbage at once. Its finalizer runs at the
        // next collection and creates its replacement, forming a self-renewing chain.
        new GCWatcher();
    }

    void Update()
    {
        while (gcTimes.TryDequeue(out long gcTime))
        {
            // The first event only sets the baseline. For example, timestamps 1000 and 3500 ms log
            // 2.50 s.
            if (lastGCtime >= 0)
            {
                // Calculate time since last GC event in seconds with two digits
                float secondsSinceLastGC = (gcTime - lastGCtime) / 1000f;
                UnityEngine.Debug.Log($"{LOG_TAG} GC occurred. Seconds since last GC: {secondsSinceLastGC:F2}");
            }

            // Update the last GC time to the most recent event
            lastGCtime = gcTime;
        }
    }
}
