using System;

[Serializable]
public class MXPayload
{
	// This UDP message is not grouped by blendshape, all blendshape values are just send in sequence
	// -> The order of each value in the array is important
	//
	// See also https://docs.omniverse.nvidia.com/maxine/eyecontact/latest/index.html#features-eyecontact-model-input
	//

	/** Info **/
	public float fps; // Actual frame rate of the tracker
	/// <summary>
	/// An int count, distinct from cam, which is a frame pointer.
	/// </summary>
	public int num; // Number of WebCams
	public float cnf; // [DEPECRATED FOR COMPATIBILITY] Tracker status confidence value [0,1]
	public int cam; // frameptr for camera calibration

	/** Control **/
	public bool shw; // Display WebCam Visualization Window

	/** Expression **/
	public float[] exp; // [DEPECRATED FOR COMPATIBILITY] Blendshape expression values [52]

	/** Eye Expression **/
	public float[] rex;  // [DEPRECATED] Eye expression values [66] without mask

	/** Calibration values **/
	public float[] cal; // Calibration values [8]
	/// <summary>
	/// cal, scl and xpt must share one length and blendshape order, matching the lists indexed in
	/// MXParamFinetuning.
	/// </summary>
	public float[] scl; // Scale values [8]
	public float[] xpt; // Exponent values [8]

	/** Head pose **/
	public float[] rot; // [DEPECRATED FOR COMPATIBILITY] head rotation values [4], quaternan
	public float[] pos; // [DEPECRATED FOR COMPATIBILITY] head position values [4]

	/** Landmarks **/
	public int[] pts; // Landmark values
}
