using System.Collections.Generic;

/// <summary>
/// Picks items at random but makes the item just picked less likely next time, so the same item
/// rarely comes up many times in a row. Weights recover by half towards 1 with every pick.
/// </summary>
public class AntiStreakRandom<T>
{
    private readonly List<T> items;
    private readonly float[] weights;
    private readonly float pickedWeight;

    public AntiStreakRandom(IEnumerable<T> items, float pickedWeight)
    {
        this.items = items == null ? new List<T>() : new List<T>(items);
        this.pickedWeight = pickedWeight;
        weights = new float[this.items.Count];
        for (int i = 0; i < weights.Length; i++)
        {
            weights[i] = 1f;
        }
    }

    public T GetRandomItem()
    {
        if (items.Count == 0)
        {
            return default;
        }
        float total = 0f;
        foreach (float weight in weights)
        {
            total += weight;
        }
        float roll = RandomHelper.RandomFloat() * total;
        int picked = items.Count - 1;
        for (int i = 0; i < weights.Length; i++)
        {
            roll -= weights[i];
            if (roll < 0f)
            {
                picked = i;
                break;
            }
        }
        for (int i = 0; i < weights.Length; i++)
        {
            weights[i] += (1f - weights[i]) * 0.5f;
        }
        weights[picked] = pickedWeight;
        return items[picked];
    }
}
