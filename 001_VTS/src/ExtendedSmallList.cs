using System.Collections.Generic;

/// <summary>
/// List of the few items a scroller shows; cleared and refilled in place.
/// </summary>
public class ExtendedSmallList<T> : List<T>
{
}
