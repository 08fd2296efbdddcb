using System;
using System.Collections.Generic;

public static class RandomHelper
{
    private static readonly Random random = new Random();
    private static readonly Dictionary<string, RandomTracker> trackers = new Dictionary<string, RandomTracker>();

    public static float RandomFloat01Inclusive()
    {
        return RandomFloatInclusive(0f, 1f);
    }

    public static float RandomFloatPlusMinusOneInclusive()
    {
        return RandomFloatInclusive(-1f, 1f);
    }

    public static float RandomFloatInclusive(float min, float max)
    {
        lock (random)
        {
            return min + (float)(random.Next(0, int.MaxValue) / (double)(int.MaxValue - 1)) * (max - min);
        }
    }

    /// <summary>
    /// Between 0 (inclusive) and 1 (exclusive).
    /// </summary>
    public static float RandomFloat()
    {
        lock (random)
        {
            return (float)random.NextDouble();
        }
    }

    public static int RandomIntInclusive(int min, int max)
    {
        lock (random)
        {
            return random.Next(min, max + 1);
        }
    }

    public static bool RandomBool()
    {
        return RandomIntInclusive(0, 1) == 1;
    }

    /// <summary>
    /// True with the given chance (0 = never, 1 = always).
    /// </summary>
    public static bool RollRandom(float chance)
    {
        return chance > 0f && RandomFloat() < chance;
    }

    public static Tuple<float, float, float> ThreeFloatsThatAddUpToOne()
    {
        float a = RandomFloat01Inclusive();
        float b = RandomFloat01Inclusive();
        float low = Math.Min(a, b);
        float high = Math.Max(a, b);
        return Tuple.Create(low, high - low, 1f - high);
    }

    /// <summary>
    /// The tracker registered under this ID, created if new. Item1 tells whether it already
    /// existed.
    /// </summary>
    public static Tuple<bool, RandomTracker> InitRandomTracker(string id, float baseChance, float chanceIncrease, float maxChance, int guaranteedAfterRolls = -1)
    {
        lock (trackers)
        {
            if (trackers.TryGetValue(id, out RandomTracker existing))
            {
                return Tuple.Create(true, existing);
            }
            RandomTracker tracker = new RandomTracker
            {
                ID = id,
                BaseChance = baseChance,
                ChanceIncrease = chanceIncrease,
                MaxChance = maxChance,
                GuaranteedAfterRolls = guaranteedAfterRolls,
                CurrentChance = baseChance
            };
            trackers[id] = tracker;
            return Tuple.Create(false, tracker);
        }
    }

    public static bool RollFor(RandomTracker tracker)
    {
        if (tracker == null)
        {
            return false;
        }
        bool guaranteed = tracker.GuaranteedAfterRolls > 0 && tracker.FailedRolls >= tracker.GuaranteedAfterRolls;
        if (guaranteed || RollRandom(tracker.CurrentChance))
        {
            tracker.FailedRolls = 0;
            tracker.CurrentChance = tracker.BaseChance;
            return true;
        }
        tracker.FailedRolls++;
        tracker.CurrentChance = Math.Min(tracker.CurrentChance + tracker.ChanceIncrease, tracker.MaxChance);
        return false;
    }
}
