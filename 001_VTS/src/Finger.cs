/// <summary>
/// Represents a finger on a hand.
/// </summary>
public enum Finger { THUMB, INDEX, MIDDLE, RING, PINKY }
