using System.Collections.Generic;

/// <summary>
/// Steps all its faders with one Update call.
/// </summary>
public class ValueFaderContainer : ValueFader
{
    private readonly List<ValueFader> faders = new List<ValueFader>();

    public void Add(ValueFader fader)
    {
        faders.Add(fader);
    }

    public void Update()
    {
        foreach (ValueFader fader in faders)
        {
            fader.Update();
        }
    }
}
