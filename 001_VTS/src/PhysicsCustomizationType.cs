/// <summary>
/// Names three physics settings; PhysicsStrength is 0, so it is the default value.
/// </summary>
public enum PhysicsCustomizationType
{
    PhysicsStrength,
    PhysicsWind,
    WorldSpacePhysics
}
