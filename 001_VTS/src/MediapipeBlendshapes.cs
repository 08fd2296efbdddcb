/// <summary>
/// Enum of the recognized Mediapipe blendshapes.
/// </summary>
public enum MediapipeBlendshapes
{
	#pragma warning disable CS1591

	/// <summary>
	/// _neutral takes value 0, so the other members run from browDownLeft (1) to noseSneerRight
	/// (51). Names are sorted alphabetically, with Left before Right.
	/// </summary>
	_neutral,
	browDownLeft,
	browDownRight,
	browInnerUp,
	browOuterUpLeft,
	browOuterUpRight,
	cheekPuff,
	cheekSquintLeft,
	cheekSquintRight,
	eyeBlinkLeft,
	eyeBlinkRight,
	eyeLookDownLeft,
	eyeLookDownRight,
	eyeLookInLeft,
	eyeLookInRight,
	eyeLookOutLeft,
	eyeLookOutRight,
	eyeLookUpLeft,
	eyeLookUpRight,
	eyeSquintLeft,
	eyeSquintRight,
	eyeWideLeft,
	eyeWideRight,
	jawForward,
	jawLeft,
	jawOpen,
	jawRight,
	mouthClose,
	mouthDimpleLeft,
	mouthDimpleRight,
	mouthFrownLeft,
	mouthFrownRight,
	mouthFunnel,
	mouthLeft,
	mouthLowerDownLeft,
	mouthLowerDownRight,
	mouthPressLeft,
	mouthPressRight,
	mouthPucker,
	mouthRight,
	mouthRollLower,
	mouthRollUpper,
	mouthShrugLower,
	mouthShrugUpper,
	mouthSmileLeft,
	mouthSmileRight,
	mouthStretchLeft,
	mouthStretchRight,
	mouthUpperUpLeft,
	mouthUpperUpRight,
	noseSneerLeft,
	/// <summary>
	/// This is the last member, with value 51.
	/// </summary>
	noseSneerRight
}
