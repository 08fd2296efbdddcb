/*
 * Maps Live2D model parameter names to a fixed set of parameter IDs, accepting the spellings of
 * two parameter versions. Two static instances, one per version, hold the name strings in their
 * properties. The static dictionary is built from both instances and lists every accepted spelling
 * for each ID. GetParamID and IsDefaultParam look names up exactly through that dictionary.
 * GetAlternativeNames matches ignoring case and returns all spellings that share the matched
 * name's ID. The explicit conversion from the version enum picks which instance a caller reads
 * names from.
 */
using System;
using System.Collections.Generic;

public class Live2DParamNames
{
	/// <summary>
	/// NonDefault is the first member, so it has value 0 and is what default(Live2DParameterID)
	/// yields; GetParamID also returns it for any name it cannot find. Every other member is a key
	/// in paramNameDictionary.
	/// </summary>
	public enum Live2DParameterID
	{
		NonDefault,
		ParamAngleX,
		ParamAngleY,
		ParamAngleZ,
		ParamBodyAngleX,
		ParamBodyAngleY,
		ParamBodyAngleZ,
		ParamEyeBallX,
		ParamEyeBallY,
		/// <summary>
		/// Names spelled ParamMouthOpenY in either version also resolve to this ID.
		/// </summary>
		ParamMouthOpen,
		ParamMouthForm,
		ParamBrowLY,
		ParamBrowRY,
		ParamBrowLForm,
		ParamBrowRForm,
		ParamEyeLOpen,
		ParamEyeROpen,
		ParamEyeLSmile,
		ParamEyeRSmile,
		/// <summary>
		/// Both the cheek spellings and the Tere spellings of either version resolve to this ID.
		/// </summary>
		ParamCheek,
		ParamStep,
		ParamBreath,
		ParamMouthX,
		ParamTongue,
		/// <summary>
		/// Each hand and finger ID accepts exactly two names, one per version.
		/// </summary>
		HandLeftFound,
		HandRightFound,
		BothHandsFound,
		HandDistance,
		HandLeftPositionX,
		HandLeftPositionY,
		HandLeftPositionZ,
		HandRightPositionX,
		HandRightPositionY,
		HandRightPositionZ,
		HandLeftAngleX,
		HandLeftAngleZ,
		HandRightAngleX,
		HandRightAngleZ,
		HandLeftOpen,
		HandRightOpen,
		HandLeftFinger_1_Thumb,
		HandLeftFinger_2_Index,
		HandLeftFinger_3_Middle,
		HandLeftFinger_4_Ring,
		HandLeftFinger_5_Pinky,
		HandRightFinger_1_Thumb,
		HandRightFinger_2_Index,
		HandRightFinger_3_Middle,
		HandRightFinger_4_Ring,
		HandRightFinger_5_Pinky,
		/// <summary>
		/// Each vowel and silence ID accepts six names: the _1, _2 and _3 spellings from each
		/// version.
		/// </summary>
		ParamA,
		ParamI,
		ParamU,
		ParamE,
		ParamO,
		ParamSilence
	}

	/// <summary>
	/// Used only through the explicit conversion operator: Version1 selects the upper-case,
	/// underscore-separated names of V1 and Version2 selects the PascalCase names of V2.
	/// </summary>
	public enum Live2DParameterVersion
	{
		Version1,
		Version2
	}

	/// <summary>
	/// Returned by the conversion operator for any version value that is neither named member, such
	/// as an out-of-range integer cast to the enum.
	/// </summary>
	private static Live2DParamNames defaultParams = V2;

	/// <summary>
	/// The upper-case, underscore-separated name set. The object initializer can use the private
	/// setters because it runs inside the class.
	/// </summary>
	private static readonly Live2DParamNames V1 = new Live2DParamNames
	{
		ParamAngleX = "PARAM_ANGLE_X",
		ParamAngleY = "PARAM_ANGLE_Y",
		ParamAngleZ = "PARAM_ANGLE_Z",
		ParamBodyAngleX = "PARAM_BODY_ANGLE_X",
		ParamBodyAngleY = "PARAM_BODY_ANGLE_Y",
		ParamBodyAngleZ = "PARAM_BODY_ANGLE_Z",
		ParamEyeBallX = "PARAM_EYE_BALL_X",
		ParamEyeBallY = "PARAM_EYE_BALL_Y",
		ParamMouthOpenY = "PARAM_MOUTH_OPEN_Y",
		ParamMouthOpen = "PARAM_MOUTH_OPEN",
		ParamMouthForm = "PARAM_MOUTH_FORM",
		ParamBrowRY = "PARAM_BROW_R_Y",
		ParamBrowLY = "PARAM_BROW_L_Y",
		ParamBrowRForm = "PARAM_BROW_R_FORM",
		ParamBrowLForm = "PARAM_BROW_L_FORM",
		ParamEyeROpen = "PARAM_EYE_R_OPEN",
		ParamEyeLOpen = "PARAM_EYE_L_OPEN",
		ParamEyeRSmile = "PARAM_EYE_R_SMILE",
		ParamEyeLSmile = "PARAM_EYE_L_SMILE",
		ParamCheek = "PARAM_CHEEK",
		ParamTere = "PARAM_TERE",
		ParamStep = "PARAM_STEP",
		ParamBreath = "PARAM_BREATH",
		ParamMouthX = "PARAM_MOUTH_X",
		ParamTongue = "PARAM_TONGUE",
		HandLeftFound = "HAND_LEFT_FOUND",
		HandRightFound = "HAND_RIGHT_FOUND",
		BothHandsFound = "BOTH_HANDS_FOUND",
		HandDistance = "HAND_DISTANCE",
		HandLeftPositionX = "HAND_LEFT_POSITION_X",
		HandLeftPositionY = "HAND_LEFT_POSITION_Y",
		HandLeftPositionZ = "HAND_LEFT_POSITION_Z",
		HandRightPositionX = "HAND_RIGHT_POSITION_X",
		HandRightPositionY = "HAND_RIGHT_POSITION_Y",
		HandRightPositionZ = "HAND_RIGHT_POSITION_Z",
		HandLeftAngleX = "HAND_LEFT_ANGLE_X",
		HandLeftAngleZ = "HAND_LEFT_ANGLE_Z",
		HandRightAngleX = "HAND_RIGHT_ANGLE_X",
		HandRightAngleZ = "HAND_RIGHT_ANGLE_Z",
		HandLeftOpen = "HAND_LEFT_OPEN",
		HandRightOpen = "HAND_RIGHT_OPEN",
		HandLeftFinger_1_Thumb = "HAND_LEFT_FINGER_1_THUMB",
		HandLeftFinger_2_Index = "HAND_LEFT_FINGER_2_INDEX",
		HandLeftFinger_3_Middle = "HAND_LEFT_FINGER_3_MIDDLE",
		HandLeftFinger_4_Ring = "HAND_LEFT_FINGER_4_RING",
		HandLeftFinger_5_Pinky = "HAND_LEFT_FINGER_5_PINKY",
		HandRightFinger_1_Thumb = "HAND_RIGHT_FINGER_1_THUMB",
		HandRightFinger_2_Index = "HAND_RIGHT_FINGER_2_INDEX",
		HandRightFinger_3_Middle = "HAND_RIGHT_FINGER_3_MIDDLE",
		HandRightFinger_4_Ring = "HAND_RIGHT_FINGER_4_RING",
		HandRightFinger_5_Pinky = "HAND_RIGHT_FINGER_5_PINKY",
		ParamA_1 = "PARAM_A",
		ParamI_1 = "PARAM_I",
		ParamU_1 = "PARAM_U",
		ParamE_1 = "PARAM_E",
		ParamO_1 = "PARAM_O",
		ParamSilence_1 = "PARAM_SILENCE",
		ParamA_2 = "PARAM_MOUTH_A",
		ParamI_2 = "PARAM_MOUTH_I",
		ParamU_2 = "PARAM_MOUTH_U",
		ParamE_2 = "PARAM_MOUTH_E",
		ParamO_2 = "PARAM_MOUTH_O",
		ParamSilence_2 = "PARAM_MOUTH_SILENCE",
		ParamA_3 = "PARAM_MOUTH_FORM_A",
		ParamI_3 = "PARAM_MOUTH_FORM_I",
		ParamU_3 = "PARAM_MOUTH_FORM_U",
		ParamE_3 = "PARAM_MOUTH_FORM_E",
		ParamO_3 = "PARAM_MOUTH_FORM_O",
		ParamSilence_3 = "PARAM_MOUTH_FORM_SILENCE"
	};

	/// <summary>
	/// Same properties as V1 with PascalCase spellings. The bare vowel names sit in the _1 slots,
	/// the Mouth-prefixed ones in _2 and the MouthForm-prefixed ones in _3.
	/// </summary>
	private static readonly Live2DParamNames V2 = new Live2DParamNames
	{
		ParamAngleX = "ParamAngleX",
		ParamAngleY = "ParamAngleY",
		ParamAngleZ = "ParamAngleZ",
		ParamBodyAngleX = "ParamBodyAngleX",
		ParamBodyAngleY = "ParamBodyAngleY",
		ParamBodyAngleZ = "ParamBodyAngleZ",
		ParamEyeBallX = "ParamEyeBallX",
		ParamEyeBallY = "ParamEyeBallY",
		ParamMouthOpenY = "ParamMouthOpenY",
		ParamMouthOpen = "ParamMouthOpen",
		ParamMouthForm = "ParamMouthForm",
		ParamBrowRY = "ParamBrowRY",
		ParamBrowLY = "ParamBrowLY",
		ParamBrowRForm = "ParamBrowRForm",
		ParamBrowLForm = "ParamBrowLForm",
		ParamEyeROpen = "ParamEyeROpen",
		ParamEyeLOpen = "ParamEyeLOpen",
		ParamEyeRSmile = "ParamEyeRSmile",
		ParamEyeLSmile = "ParamEyeLSmile",
		ParamCheek = "ParamCheek",
		ParamTere = "ParamTere",
		ParamStep = "ParamStep",
		ParamBreath = "ParamBreath",
		ParamMouthX = "ParamMouthX",
		ParamTongue = "ParamTongue",
		HandLeftFound = "HandLeftFound",
		HandRightFound = "HandRightFound",
		BothHandsFound = "BothHandsFound",
		HandDistance = "HandDistance",
		HandLeftPositionX = "HandLeftPositionX",
		HandLeftPositionY = "HandLeftPositionY",
		HandLeftPositionZ = "HandLeftPositionZ",
		HandRightPositionX = "HandRightPositionX",
		HandRightPositionY = "HandRightPositionY",
		HandRightPositionZ = "HandRightPositionZ",
		HandLeftAngleX = "HandLeftAngleX",
		HandLeftAngleZ = "HandLeftAngleZ",
		HandRightAngleX = "HandRightAngleX",
		HandRightAngleZ = "HandRightAngleZ",
		HandLeftOpen = "HandLeftOpen",
		HandRightOpen = "HandRightOpen",
		HandLeftFinger_1_Thumb = "HandLeftFinger_1_Thumb",
		HandLeftFinger_2_Index = "HandLeftFinger_2_Index",
		HandLeftFinger_3_Middle = "HandLeftFinger_3_Middle",
		HandLeftFinger_4_Ring = "HandLeftFinger_4_Ring",
		HandLeftFinger_5_Pinky = "HandLeftFinger_5_Pinky",
		HandRightFinger_1_Thumb = "HandRightFinger_1_Thumb",
		HandRightFinger_2_Index = "HandRightFinger_2_Index",
		HandRightFinger_3_Middle = "HandRightFinger_3_Middle",
		HandRightFinger_4_Ring = "HandRightFinger_4_Ring",
		HandRightFinger_5_Pinky = "HandRightFinger_5_Pinky",
		ParamA_1 = "ParamA",
		ParamI_1 = "ParamI",
		ParamU_1 = "ParamU",
		ParamE_1 = "ParamE",
		ParamO_1 = "ParamO",
		ParamSilence_1 = "ParamSilence",
		ParamA_2 = "ParamMouthA",
		ParamI_2 = "ParamMouthI",
		ParamU_2 = "ParamMouthU",
		ParamE_2 = "ParamMouthE",
		ParamO_2 = "ParamMouthO",
		ParamSilence_2 = "ParamMouthSilence",
		ParamA_3 = "ParamMouthFormA",
		ParamI_3 = "ParamMouthFormI",
		ParamU_3 = "ParamMouthFormU",
		ParamE_3 = "ParamMouthFormE",
		ParamO_3 = "ParamMouthFormO",
		ParamSilence_3 = "ParamMouthFormSilence"
	};

	/// <summary>
	/// Every accepted spelling for each ID across both versions, V1 names listed before V2 names.
	/// NonDefault has no entry. No string appears in more than one list, even ignoring case, so a
	/// name lookup finds at most one ID. The lists are mutable, and GetAlternativeNames returns
	/// them directly rather than copying them.
	/// </summary>
	public static readonly Dictionary<Live2DParameterID, List<string>> paramNameDictionary = new Dictionary<Live2DParameterID, List<string>>
	{
		{
			Live2DParameterID.ParamAngleX,
			new List<string>
			{
				V1.ParamAngleX,
				V2.ParamAngleX
			}
		},
		{
			Live2DParameterID.ParamAngleY,
			new List<string>
			{
				V1.ParamAngleY,
				V2.ParamAngleY
			}
		},
		{
			Live2DParameterID.ParamAngleZ,
			new List<string>
			{
				V1.ParamAngleZ,
				V2.ParamAngleZ
			}
		},
		{
			Live2DParameterID.ParamBodyAngleX,
			new List<string>
			{
				V1.ParamBodyAngleX,
				V2.ParamBodyAngleX
			}
		},
		{
			Live2DParameterID.ParamBodyAngleY,
			new List<string>
			{
				V1.ParamBodyAngleY,
				V2.ParamBodyAngleY
			}
		},
		{
			Live2DParameterID.ParamBodyAngleZ,
			new List<string>
			{
				V1.ParamBodyAngleZ,
				V2.ParamBodyAngleZ
			}
		},
		{
			Live2DParameterID.ParamEyeBallX,
			new List<string>
			{
				V1.ParamEyeBallX,
				V2.ParamEyeBallX
			}
		},
		{
			Live2DParameterID.ParamEyeBallY,
			new List<string>
			{
				V1.ParamEyeBallY,
				V2.ParamEyeBallY
			}
		},
		{
			Live2DParameterID.ParamMouthOpen,
			new List<string>
			{
				V1.ParamMouthOpen,
				V2.ParamMouthOpen,
				V1.ParamMouthOpenY,
				V2.ParamMouthOpenY
			}
		},
		{
			Live2DParameterID.ParamMouthForm,
			new List<string>
			{
				V1.ParamMouthForm,
				V2.ParamMouthForm
			}
		},
		{
			Live2DParameterID.ParamBrowLY,
			new List<string>
			{
				V1.ParamBrowLY,
				V2.ParamBrowLY
			}
		},
		{
			Live2DParameterID.ParamBrowRY,
			new List<string>
			{
				V1.ParamBrowRY,
				V2.ParamBrowRY
			}
		},
		{
			Live2DParameterID.ParamBrowLForm,
			new List<string>
			{
				V1.ParamBrowLForm,
				V2.ParamBrowLForm
			}
		},
		{
			Live2DParameterID.ParamBrowRForm,
			new List<string>
			{
				V1.ParamBrowRForm,
				V2.ParamBrowRForm
			}
		},
		{
			Live2DParameterID.ParamEyeLOpen,
			new List<string>
			{
				V1.ParamEyeLOpen,
				V2.ParamEyeLOpen
			}
		},
		{
			Live2DParameterID.ParamEyeROpen,
			new List<string>
			{
				V1.ParamEyeROpen,
				V2.ParamEyeROpen
			}
		},
		{
			Live2DParameterID.ParamEyeRSmile,
			new List<string>
			{
				V1.ParamEyeRSmile,
				V2.ParamEyeRSmile
			}
		},
		{
			Live2DParameterID.ParamEyeLSmile,
			new List<string>
			{
				V1.ParamEyeLSmile,
				V2.ParamEyeLSmile
			}
		},
		{
			Live2DParameterID.ParamCheek,
			new List<string>
			{
				V1.ParamCheek,
				V1.ParamTere,
				V2.ParamCheek,
				V2.ParamTere
			}
		},
		{
			Live2DParameterID.ParamStep,
			new List<string>
			{
				V1.ParamStep,
				V2.ParamStep
			}
		},
		{
			Live2DParameterID.ParamBreath,
			new List<string>
			{
				V1.ParamBreath,
				V2.ParamBreath
			}
		},
		{
			Live2DParameterID.ParamMouthX,
			new List<string>
			{
				V1.ParamMouthX,
				V2.ParamMouthX
			}
		},
		{
			Live2DParameterID.ParamTongue,
			new List<string>
			{
				V1.ParamTongue,
				V2.ParamTongue
			}
		},
		{
			Live2DParameterID.ParamA,
			new List<string>
			{
				V1.ParamA_1,
				V1.ParamA_2,
				V1.ParamA_3,
				V2.ParamA_1,
				V2.ParamA_2,
				V2.ParamA_3
			}
		},
		{
			Live2DParameterID.ParamI,
			new List<string>
			{
				V1.ParamI_1,
				V1.ParamI_2,
				V1.ParamI_3,
				V2.ParamI_1,
				V2.ParamI_2,
				V2.ParamI_3
			}
		},
		{
			Live2DParameterID.ParamU,
			new List<string>
			{
				V1.ParamU_1,
				V1.ParamU_2,
				V1.ParamU_3,
				V2.ParamU_1,
				V2.ParamU_2,
				V2.ParamU_3
			}
		},
		{
			Live2DParameterID.ParamE,
			new List<string>
			{
				V1.ParamE_1,
				V1.ParamE_2,
				V1.ParamE_3,
				V2.ParamE_1,
				V2.ParamE_2,
				V2.ParamE_3
			}
		},
		{
			Live2DParameterID.ParamO,
			new List<string>
			{
				V1.ParamO_1,
				V1.ParamO_2,
				V1.ParamO_3,
				V2.ParamO_1,
				V2.ParamO_2,
				V2.ParamO_3
			}
		},
		{
			Live2DParameterID.ParamSilence,
			new List<string>
			{
				V1.ParamSilence_1,
				V1.ParamSilence_2,
				V1.ParamSilence_3,
				V2.ParamSilence_1,
				V2.ParamSilence_2,
				V2.ParamSilence_3
			}
		},
		{
			Live2DParameterID.HandLeftFound,
			new List<string>
			{
				V1.HandLeftFound,
				V2.HandLeftFound
			}
		},
		{
			Live2DParameterID.HandRightFound,
			new List<string>
			{
				V1.HandRightFound,
				V2.HandRightFound
			}
		},
		{
			Live2DParameterID.BothHandsFound,
			new List<string>
			{
				V1.BothHandsFound,
				V2.BothHandsFound
			}
		},
		{
			Live2DParameterID.HandDistance,
			new List<string>
			{
				V1.HandDistance,
				V2.HandDistance
			}
		},
		{
			Live2DParameterID.HandLeftPositionX,
			new List<string>
			{
				V1.HandLeftPositionX,
				V2.HandLeftPositionX
			}
		},
		{
			Live2DParameterID.HandLeftPositionY,
			new List<string>
			{
				V1.HandLeftPositionY,
				V2.HandLeftPositionY
			}
		},
		{
			Live2DParameterID.HandLeftPositionZ,
			new List<string>
			{
				V1.HandLeftPositionZ,
				V2.HandLeftPositionZ
			}
		},
		{
			Live2DParameterID.HandRightPositionX,
			new List<string>
			{
				V1.HandRightPositionX,
				V2.HandRightPositionX
			}
		},
		{
			Live2DParameterID.HandRightPositionY,
			new List<string>
			{
				V1.HandRightPositionY,
				V2.HandRightPositionY
			}
		},
		{
			Live2DParameterID.HandRightPositionZ,
			new List<string>
			{
				V1.HandRightPositionZ,
				V2.HandRightPositionZ
			}
		},
		{
			Live2DParameterID.HandLeftAngleX,
			new List<string>
			{
				V1.HandLeftAngleX,
				V2.HandLeftAngleX
			}
		},
		{
			Live2DParameterID.HandLeftAngleZ,
			new List<string>
			{
				V1.HandLeftAngleZ,
				V2.HandLeftAngleZ
			}
		},
		{
			Live2DParameterID.HandRightAngleX,
			new List<string>
			{
				V1.HandRightAngleX,
				V2.HandRightAngleX
			}
		},
		{
			Live2DParameterID.HandRightAngleZ,
			new List<string>
			{
				V1.HandRightAngleZ,
				V2.HandRightAngleZ
			}
		},
		{
			Live2DParameterID.HandLeftOpen,
			new List<string>
			{
				V1.HandLeftOpen,
				V2.HandLeftOpen
			}
		},
		{
			Live2DParameterID.HandRightOpen,
			new List<string>
			{
				V1.HandRightOpen,
				V2.HandRightOpen
			}
		},
		{
			Live2DParameterID.HandLeftFinger_1_Thumb,
			new List<string>
			{
				V1.HandLeftFinger_1_Thumb,
				V2.HandLeftFinger_1_Thumb
			}
		},
		{
			Live2DParameterID.HandLeftFinger_2_Index,
			new List<string>
			{
				V1.HandLeftFinger_2_Index,
				V2.HandLeftFinger_2_Index
			}
		},
		{
			Live2DParameterID.HandLeftFinger_3_Middle,
			new List<string>
			{
				V1.HandLeftFinger_3_Middle,
				V2.HandLeftFinger_3_Middle
			}
		},
		{
			Live2DParameterID.HandLeftFinger_4_Ring,
			new List<string>
			{
				V1.HandLeftFinger_4_Ring,
				V2.HandLeftFinger_4_Ring
			}
		},
		{
			Live2DParameterID.HandLeftFinger_5_Pinky,
			new List<string>
			{
				V1.HandLeftFinger_5_Pinky,
				V2.HandLeftFinger_5_Pinky
			}
		},
		{
			Live2DParameterID.HandRightFinger_1_Thumb,
			new List<string>
			{
				V1.HandRightFinger_1_Thumb,
				V2.HandRightFinger_1_Thumb
			}
		},
		{
			Live2DParameterID.HandRightFinger_2_Index,
			new List<string>
			{
				V1.HandRightFinger_2_Index,
				V2.HandRightFinger_2_Index
			}
		},
		{
			Live2DParameterID.HandRightFinger_3_Middle,
			new List<string>
			{
				V1.HandRightFinger_3_Middle,
				V2.HandRightFinger_3_Middle
			}
		},
		{
			Live2DParameterID.HandRightFinger_4_Ring,
			new List<string>
			{
				V1.HandRightFinger_4_Ring,
				V2.HandRightFinger_4_Ring
			}
		},
		{
			Live2DParameterID.HandRightFinger_5_Pinky,
			new List<string>
			{
				V1.HandRightFinger_5_Pinky,
				V2.HandRightFinger_5_Pinky
			}
		}
	};

	/// <summary>
	/// Each property holds one version's spelling of a parameter name. The setters are private, so
	/// the values come only from the V1 and V2 initializers.
	/// </summary>
	public string ParamAngleX { get; private set; }

	public string ParamAngleY { get; private set; }

	public string ParamAngleZ { get; private set; }

	public string ParamBodyAngleX { get; private set; }

	public string ParamBodyAngleY { get; private set; }

	public string ParamBodyAngleZ { get; private set; }

	public string ParamEyeBallX { get; private set; }

	public string ParamEyeBallY { get; private set; }

	/// <summary>
	/// Has no ID of its own; the dictionary lists it under ParamMouthOpen, after the plain
	/// mouth-open spellings.
	/// </summary>
	public string ParamMouthOpenY { get; private set; }

	public string ParamMouthOpen { get; private set; }

	public string ParamMouthForm { get; private set; }

	public string ParamBrowLY { get; private set; }

	public string ParamBrowRY { get; private set; }

	public string ParamBrowLForm { get; private set; }

	public string ParamBrowRForm { get; private set; }

	public string ParamEyeROpen { get; private set; }

	public string ParamEyeLOpen { get; private set; }

	public string ParamEyeRSmile { get; private set; }

	public string ParamEyeLSmile { get; private set; }

	public string ParamCheek { get; private set; }

	/// <summary>
	/// Has no ID of its own; the dictionary lists it under ParamCheek next to the cheek spelling of
	/// the same version.
	/// </summary>
	public string ParamTere { get; private set; }

	public string ParamStep { get; private set; }

	public string ParamBreath { get; private set; }

	public string ParamMouthX { get; private set; }

	public string ParamTongue { get; private set; }

	public string HandLeftFound { get; private set; }

	public string HandRightFound { get; private set; }

	public string BothHandsFound { get; private set; }

	public string HandDistance { get; private set; }

	public string HandLeftPositionX { get; private set; }

	public string HandLeftPositionY { get; private set; }

	public string HandLeftPositionZ { get; private set; }

	public string HandRightPositionX { get; private set; }

	public string HandRightPositionY { get; private set; }

	public string HandRightPositionZ { get; private set; }

	public string HandLeftAngleX { get; private set; }

	public string HandLeftAngleZ { get; private set; }

	public string HandRightAngleX { get; private set; }

	public string HandRightAngleZ { get; private set; }

	public string HandLeftOpen { get; private set; }

	public string HandRightOpen { get; private set; }

	public string HandLeftFinger_1_Thumb { get; private set; }

	public string HandLeftFinger_2_Index { get; private set; }

	public string HandLeftFinger_3_Middle { get; private set; }

	public string HandLeftFinger_4_Ring { get; private set; }

	public string HandLeftFinger_5_Pinky { get; private set; }

	public string HandRightFinger_1_Thumb { get; private set; }

	public string HandRightFinger_2_Index { get; private set; }

	public string HandRightFinger_3_Middle { get; private set; }

	public string HandRightFinger_4_Ring { get; private set; }

	public string HandRightFinger_5_Pinky { get; private set; }

	/// <summary>
	/// The _1 group holds the bare vowel and silence names. Each of the three groups gives one
	/// spelling per version to the ParamA through ParamSilence entries.
	/// </summary>
	public string ParamA_1 { get; private set; }

	public string ParamI_1 { get; private set; }

	public string ParamU_1 { get; private set; }

	public string ParamE_1 { get; private set; }

	public string ParamO_1 { get; private set; }

	public string ParamSilence_1 { get; private set; }

	/// <summary>
	/// The _2 group holds the Mouth-prefixed spelling of each vowel and silence name.
	/// </summary>
	public string ParamA_2 { get; private set; }

	public string ParamI_2 { get; private set; }

	public string ParamU_2 { get; private set; }

	public string ParamE_2 { get; private set; }

	public string ParamO_2 { get; private set; }

	public string ParamSilence_2 { get; private set; }

	/// <summary>
	/// The _3 group holds the MouthForm-prefixed spelling. V2.ParamA_3 ("ParamMouthFormA") is a
	/// different string from V2.ParamMouthForm ("ParamMouthForm"), so the two resolve to different
	/// IDs.
	/// </summary>
	public string ParamA_3 { get; private set; }

	public string ParamI_3 { get; private set; }

	public string ParamU_3 { get; private set; }

	public string ParamE_3 { get; private set; }

	public string ParamO_3 { get; private set; }

	public string ParamSilence_3 { get; private set; }

	/// <summary>
	/// Version1 casts to V1 and Version2 to V2. Both are shared static instances, so every cast for
	/// the same version returns the same object. For example,
	/// ((Live2DParamNames)Live2DParameterVersion.Version1).ParamAngleX is "PARAM_ANGLE_X".
	/// </summary>
	public static explicit operator Live2DParamNames(Live2DParameterVersion version)
	{
		switch (version)
		{
		case Live2DParameterVersion.Version1:
			return V1;
		case Live2DParameterVersion.Version2:
			return V2;
		// Reached only by enum values outside the two named members.
		default:
			return defaultParams;
		}
	}

	/// <summary>
	/// True when the name exactly matches any known spelling of either version, as decided by
	/// GetParamID. Matching is case-sensitive: "ParamAngleX" gives true and "paramanglex" gives
	/// false, even though GetAlternativeNames accepts the latter.
	/// </summary>
	public static bool IsDefaultParam(string paramName)
	{
		return !GetParamID(paramName).Equals(Live2DParameterID.NonDefault);
	}

	/// <summary>
	/// Scans the dictionary and returns the first ID whose list holds the name. List.Contains uses
	/// default string equality, so the match is exact and case-sensitive. No spelling is shared
	/// between lists, so the result does not depend on enumeration order. A null, empty or unknown
	/// name matches nothing and yields NonDefault. An unknown name makes the scan check every list
	/// before it gives up.
	/// </summary>
	public static Live2DParameterID GetParamID(string paramName)
	{
		foreach (KeyValuePair<Live2DParameterID, List<string>> item in paramNameDictionary)
		{
			if (item.Value.Contains(paramName))
			{
				return item.Key;
			}
		}
		return Live2DParameterID.NonDefault;
	}

	/// <summary>
	/// Returns every spelling that shares an ID with the given name, including the name's own
	/// stored spelling, matched ignoring case under the invariant culture. For example,
	/// "parammouthopeny" matches V2.ParamMouthOpenY, so the result is the ParamMouthOpen list of
	/// four names: PARAM_MOUTH_OPEN, ParamMouthOpen, PARAM_MOUTH_OPEN_Y and ParamMouthOpenY.
	/// </summary>
	public static List<string> GetAlternativeNames(string paramName)
	{
		// A null name, or one rejected by StringHelper.IsNullOrEmptyOrWhitespace, skips the search
		// and falls through to the empty list.
		if (paramName != null && !StringHelper.IsNullOrEmptyOrWhitespace(paramName))
		{
			foreach (KeyValuePair<Live2DParameterID, List<string>> item in paramNameDictionary)
			{
				foreach (string item2 in item.Value)
				{
					// Case is ignored, so "PARAM_ANGLE_X", "param_angle_x" and "PARAMANGLEX" all
					// match an entry. Underscores still count, so "param_anglex" matches neither
					// spelling.
					if (item2.Equals(paramName, StringComparison.InvariantCultureIgnoreCase))
					{
						// Returns the dictionary's own List instance rather than a copy. A caller
						// that adds to or removes from it changes what GetParamID and later calls
						// see.
						return item.Value;
					}
				}
			}
		}
		// A new empty list on every call, returned for unknown names as well as for rejected
		// input, so callers can modify it without affecting the dictionary.
		return new List<string>();
	}
}
