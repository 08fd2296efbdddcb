/// <summary>
/// Bullet types.
/// </summary>
public enum BulletType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; append new types at the end.
    /// </summary>
    TypeA,
    TypeB,
    TypeKSP
}
