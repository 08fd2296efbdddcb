/// <summary>
/// Options for one random Workshop load; both filters start off.
/// </summary>
public class WorkshopRandomItemLoaderConfig
{
    public bool OnlyVerifiedItems = false;
    public bool OnlyAtLeast10RatingsAndGoodScore = false;
}
