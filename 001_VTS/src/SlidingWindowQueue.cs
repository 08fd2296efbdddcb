using System.Collections.Generic;

/// <summary>
/// The last N values and their mean.
/// </summary>
public class SlidingWindowQueue
{
    private readonly Queue<float> values = new Queue<float>();
    private readonly int windowSize;
    private float runningSum;

    public SlidingWindowQueue(int windowSize)
    {
        this.windowSize = windowSize < 1 ? 1 : windowSize;
    }

    public void Enqueue(float value)
    {
        values.Enqueue(value);
        runningSum += value;
        while (values.Count > windowSize)
        {
            runningSum -= values.Dequeue();
        }
    }

    public int Count()
    {
        return values.Count;
    }

    /// <summary>
    /// Mean from a running sum (cheap, may drift by float rounding).
    /// </summary>
    public float Average => values.Count == 0 ? 0f : runningSum / values.Count;

    public float AverageExact
    {
        get
        {
            if (values.Count == 0)
            {
                return 0f;
            }
            double sum = 0;
            foreach (float value in values)
            {
                sum += value;
            }
            return (float)(sum / values.Count);
        }
    }
}
