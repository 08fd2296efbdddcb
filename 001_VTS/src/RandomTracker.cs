using System;

/// <summary>
/// A rare random event whose chance grows with every miss: it starts at BaseChance, grows by
/// ChanceIncrease per failed roll up to MaxChance, and a hit resets it. After GuaranteedAfterRolls
/// misses in a row (if set) the next roll hits.
/// </summary>
[Serializable]
public class RandomTracker
{
    public string ID;
    public float BaseChance;
    public float ChanceIncrease;
    public float MaxChance;
    public int GuaranteedAfterRolls = -1;
    public float CurrentChance;
    public int FailedRolls;
}
