/// <summary>
/// Index of a muscle in the engine's humanoid pose (HumanPose.muscles), used as a dictionary key.
/// </summary>
public enum MuscleID
{
}
