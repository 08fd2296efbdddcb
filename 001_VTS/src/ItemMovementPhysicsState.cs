using UnityEngine;

/// <summary>
/// Barebones state object to hold info about items' physical movements.
/// </summary>
public struct ItemMovementPhysicsState
{
    /// <summary>
    /// Shift in position since last check.
    /// </summary>
    public Vector3 movementDelta;
}
