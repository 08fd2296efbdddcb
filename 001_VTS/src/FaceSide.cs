/// <summary>
/// Represents the left or right side of the face.
/// </summary>
public enum FaceSide { Left, Right }
