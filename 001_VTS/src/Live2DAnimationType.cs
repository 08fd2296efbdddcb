/// <summary>
/// Represents the different types of animations, usually for Live2D items.
/// </summary>
public enum Live2DAnimationType { IdleAnimation, OneShotAnimation }
