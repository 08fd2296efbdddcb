/*
 * Logs the average growth of the managed heap per frame, once per second. Start disables the
 * component, so nothing is logged until something enables it again.
 */
using UnityEngine;

public class MemoryLogger : MonoBehaviour
{
    private const string LOG_TAG = "[MemoryLogger]";

    private long lastManagedHeap;
    private long positiveGcSum;
    private int framesCount;
    private float timer;

    void Start()
    {
        lastManagedHeap = System.GC.GetTotalMemory(false);
        positiveGcSum = 0;
        framesCount = 0;
        timer = 0f;
        enabled = false;
    }

    void Update()
    {
        long currentHeap = System.GC.GetTotalMemory(false);
        long delta = currentHeap - lastManagedHeap;
        lastManagedHeap = currentHeap;

        // Drops caused by collection are ignored: frame deltas of +100 KB, -500 KB and +50 KB add
        // up to 150 KB.
        if (delta > 0)
        {
            positiveGcSum += delta;
        }

        framesCount++;
        timer += Time.unscaledDeltaTime;

        // The window uses unscaled time, so it is not affected by the time scale.
        if (timer >= 1f)
        {
            float avgAllocPerFrame = framesCount > 0 ? (float)positiveGcSum / framesCount : 0f;
            UnityEngine.Debug.Log($"{LOG_TAG} Average positive GC per frame over last 1s: {avgAllocPerFrame / 1024f:F1} KB");

            // Reset counters
            positiveGcSum = 0;
            framesCount = 0;
            timer = 0f;
        }
    }
}
