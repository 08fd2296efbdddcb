/// <summary>
/// Subscription config for the model outline event, holding a single draw flag.
/// </summary>
public class Config_ModelOutlineEvent : IAPIEventConfig
{
    public bool draw;
}
