/// <summary>
/// Enum of the recognized Mocap4Face blendshapes.
/// </summary>
public enum Mocap4FaceBlendshapes
{
	#pragma warning disable CS1591

	/// <summary>
	/// Values run from 0 to 52. Left shapes mirror their right counterparts, so a left member at n
	/// pairs with a right member at 41 minus n; for example, jawLeft is 16 and jawRight is 25.
	/// </summary>
	browOuterUp_L,
	browInnerUp_L,
	browDown_L,
	eyeBlink_L,
	eyeSquint_L,
	eyeWide_L,
	eyeLookUp_L,
	eyeLookOut_L,
	eyeLookIn_L,
	eyeLookDown_L,
	noseSneer_L,
	mouthUpperUp_L,
	mouthSmile_L,
	mouthLeft,
	mouthFrown_L,
	mouthLowerDown_L,
	jawLeft,
	cheekPuff,
	mouthShrugUpper,
	mouthFunnel,
	mouthRollLower,
	jawOpen,
	tongueOut,
	mouthPucker,
	mouthRollUpper,
	jawRight,
	mouthLowerDown_R,
	mouthFrown_R,
	mouthRight,
	mouthSmile_R,
	mouthUpperUp_R,
	noseSneer_R,
	eyeLookDown_R,
	eyeLookIn_R,
	eyeLookOut_R,
	eyeLookUp_R,
	eyeWide_R,
	eyeSquint_R,
	eyeBlink_R,
	browDown_R,
	browInnerUp_R,
	browOuterUp_R,
	/// <summary>
	/// From headLeft (42) to timestamp (52), the names cover head directions, confidence, position,
	/// size and timestamp.
	/// </summary>
	headLeft,
	headRight,
	headUp,
	headDown,
	headRollLeft,
	headRollRight,
	confidence,
	posX,
	posY,
	size,
	timestamp
}
