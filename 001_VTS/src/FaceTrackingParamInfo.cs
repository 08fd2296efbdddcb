/// <summary>
/// Keeps a fixed catalogue of tracking input parameters. Each FaceTrackingParam member is paired
/// with a MetaData record holding its name, its min/max range and the TrackingParameterAvailability
/// it needs. The static constructor fills paramNameDictionary once, and all four lookup methods
/// read that one table. GetAvailablePlatforms and GetMetaData map an enum member to its record,
/// while GetParam and IsDefaultInputParam go from a string back to the enum. Records are shared
/// objects with public writable fields, so a change made through one lookup is seen by every caller
/// of that parameter. UnknownParameter is left out of the table and serves as the "no match"
/// result.
/// </summary>
public static class FaceTrackingParamInfo
{
    /// <summary>
    /// One row of the catalogue. Within this class, instances come only from the static constructor
    /// and the noItemMetaData initializer. Lookups return the stored object itself rather than a
    /// new one, so writing to its fields changes it for everyone.
    /// </summary>
    public class MetaData
    {
        /// <summary>
        /// GetParam compares this field case-sensitively. In every table entry it is spelled
        /// exactly like its enum member, which keeps string lookups and enum names in step; keep
        /// that rule when adding entries.
        /// </summary>
        public string name;
        /// <summary>
        /// Lower bound of the parameter's range. The constructor never compares min with max, so
        /// the table itself must keep min &lt;= max; every current entry also has min &lt;= 0.
        /// </summary>
        public float min;
        /// <summary>
        /// Upper bound. Widths vary a lot, e.g. 0 to 1 for MouthOpen, -15 to 15 for FacePositionX
        /// and -180 to 180 for HandLeftAngleX.
        /// </summary>
        public float max;
        /// <summary>
        /// Platform or hardware requirement. GetAvailablePlatforms returns it, or returns None when
        /// the parameter has no table entry.
        /// </summary>
        public TrackingParameterAvailability availability;
        /// <summary>
        /// The constructor does not set this, so it starts at 0f, which lies inside every range in
        /// the table. Nothing in this class writes it; because records are shared, a write by one
        /// caller is seen by all.
        /// </summary>
        public float value;

        /// <summary>
        /// Copies the four arguments as given, with no range or null checks; value keeps its
        /// default of 0f.
        /// </summary>
        public MetaData(string name,
                        float  min,
                        float  max,
                        TrackingParameterAvailability availability)
        {
            this.name = name;
            this.min = min;
            this.max = max;
            this.availability = availability;
        }
    }

    /// <summary>
    /// Member numbers are explicit and run without gaps from 0 to 127. Numeric strings given to
    /// IsDefaultInputParam resolve through these numbers, so renumbering would change which input a
    /// numeral selects.
    /// </summary>
    [System.Serializable]
    public enum FaceTrackingParam
    {
        /// <summary>
        /// Has no key in paramNameDictionary. GetParam returns it for unmatched names, GetMetaData
        /// returns null for it and GetAvailablePlatforms reports None.
        /// </summary>
        UnknownParameter = 0,
        FacePositionX = 1,
        FacePositionY = 2,
        FacePositionZ = 3,
        FaceAngleX = 4,
        FaceAngleY = 5,
        FaceAngleZ = 6,
        MouthSmile = 7,
        MouthOpen = 8,
        Brows = 9,
        TongueOut = 10,
        EyeOpenLeft = 11,
        EyeOpenRight = 12,
        EyeLeftX = 13,
        EyeLeftY = 14,
        EyeRightX = 15,
        EyeRightY = 16,
        CheekPuff = 17,
        FaceAngry = 18,
        BrowLeftY = 19,
        BrowRightY = 20,
        MousePositionX = 21,
        MousePositionY = 22,
        VoiceVolume = 23,
        VoiceFrequency = 24,
        VoiceVolumePlusMouthOpen = 25,
        VoiceFrequencyPlusMouthSmile = 26,
        MouthX = 27,
        /// <summary>
        /// HandLeftFound through HandRightFinger_5_Pinky (28 to 53) are all marked DesktopOnly in
        /// the table.
        /// </summary>
        HandLeftFound = 28,
        HandRightFound = 29,
        BothHandsFound = 30,
        HandDistance = 31,
        HandLeftPositionX = 32,
        HandLeftPositionY = 33,
        HandLeftPositionZ = 34,
        HandRightPositionX = 35,
        HandRightPositionY = 36,
        HandRightPositionZ = 37,
        HandLeftAngleX = 38,
        HandLeftAngleZ = 39,
        HandRightAngleX = 40,
        HandRightAngleZ = 41,
        HandLeftOpen = 42,
        HandRightOpen = 43,
        HandLeftFinger_1_Thumb = 44,
        HandLeftFinger_2_Index = 45,
        HandLeftFinger_3_Middle = 46,
        HandLeftFinger_4_Ring = 47,
        HandLeftFinger_5_Pinky = 48,
        HandRightFinger_1_Thumb = 49,
        HandRightFinger_2_Index = 50,
        HandRightFinger_3_Middle = 51,
        HandRightFinger_4_Ring = 52,
        HandRightFinger_5_Pinky = 53,
        /// <summary>
        /// VoiceA to VoiceSilence are numbered 54 to 59, after the hand block, but the table adds
        /// them next to the other voice entries. Insertion order has no tie to enum numbers.
        /// </summary>
        VoiceA = 54,
        VoiceI = 55,
        VoiceU = 56,
        VoiceE = 57,
        VoiceO = 58,
        VoiceSilence = 59,
        /// <summary>
        /// MocopiConnected through MocopiLowerLegRightAngleZ (60 to 88) all map to RequiresMocopi
        /// in the table.
        /// </summary>
        MocopiConnected = 60,
        MocopiHipAngleZ = 61,
        MocopiAngleX = 62,
        MocopiAngleY = 63,
        MocopiAngleZ = 64,
        MocopiBodyAngleX = 65,
        MocopiBodyAngleY = 66,
        MocopiBodyAngleZ = 67,
        MocopiBodyPositionX = 68,
        MocopiBodyPositionY = 69,
        MocopiBodyPositionZ = 70,
        MocopiUpperArmLeftAngleY = 71,
        MocopiUpperArmLeftAngleZ = 72,
        MocopiUpperArmRightAngleY = 73,
        MocopiUpperArmRightAngleZ = 74,
        MocopiLowerArmLeftAngleX = 75,
        MocopiLowerArmLeftAngleY = 76,
        MocopiLowerArmLeftAngleZ = 77,
        MocopiLowerArmRightAngleX = 78,
        MocopiLowerArmRightAngleY = 79,
        MocopiLowerArmRightAngleZ = 80,
        MocopiUpperLegLeftAngleY = 81,
        MocopiUpperLegLeftAngleZ = 82,
        MocopiUpperLegRightAngleY = 83,
        MocopiUpperLegRightAngleZ = 84,
        MocopiLowerLegLeftAngleY = 85,
        MocopiLowerLegLeftAngleZ = 86,
        MocopiLowerLegRightAngleY = 87,
        MocopiLowerLegRightAngleZ = 88,
        /// <summary>
        /// ControllerStickLeftX through ControllerOrientationZ (89 to 127) all map to
        /// RequiresController in the table.
        /// </summary>
        ControllerStickLeftX = 89,
        ControllerStickLeftY = 90,
        ControllerStickRightX = 91,
        ControllerStickRightY = 92,
        ControllerStickPressLeft = 93,
        ControllerStickPressRight = 94,
        ControllerDPadX = 95,
        ControllerDPadY = 96,
        ControllerTriangle = 97,
        ControllerCross = 98,
        ControllerSquare = 99,
        ControllerCircle = 100,
        ControllerShoulderLeft = 101,
        ControllerShoulderRight = 102,
        ControllerTriggerLeft = 103,
        ControllerTriggerRight = 104,
        ControllerOptionLeft = 105,
        ControllerOptionRight = 106,
        ControllerHome = 107,
        ControllerTouchPadPress = 108,
        ControllerButtonsAnyLeft = 109,
        ControllerButtonsAnyRight = 110,
        ControllerButtonCountLeft = 111,
        ControllerButtonCountRight = 112,
        ControllerLean = 113,
        ControllerThumbPosLeft = 114,
        ControllerThumbPosRight = 115,
        ControllerFingerPosLeft = 116,
        ControllerFingerPosRight = 117,
        ControllerTouchPadTouchCount = 118,
        ControllerTouchPadFingerLeftActive = 119,
        ControllerTouchPadFingerRightActive = 120,
        ControllerTouchPadFingerLeftX = 121,
        ControllerTouchPadFingerLeftY = 122,
        ControllerTouchPadFingerRightX = 123,
        ControllerTouchPadFingerRightY = 124,
        ControllerOrientationX = 125,
        ControllerOrientationY = 126,
        /// <summary>
        /// Last member. A new member also needs a dic.Add in the static constructor; without one,
        /// GetMetaData throws for it, GetAvailablePlatforms reports None and IsDefaultInputParam
        /// returns false.
        /// </summary>
        ControllerOrientationZ = 127,

    }

    /// <summary>
    /// A standalone record kept outside paramNameDictionary, so no lookup in this class ever
    /// returns it. Its -30 to 30 range matches FaceAngleX and FaceAngleY, and it is marked All.
    /// readonly fixes only the reference; its fields stay writable.
    /// </summary>
    public static readonly MetaData noItemMetaData =
        new MetaData("", -30.0f, 30.0f, TrackingParameterAvailability.All);

    /// <summary>
    /// Holds 127 entries, one for each member from 1 to 127, and omits only UnknownParameter.
    /// readonly stops the field from being reassigned but does not stop Add, Remove or indexer
    /// writes on the dictionary.
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<FaceTrackingParam, MetaData> paramNameDictionary;

    /// <summary>
    /// Runs once, before the first access to any static member of the class. Dictionary.Add throws
    /// ArgumentException on a repeated key; here that surfaces as TypeInitializationException and
    /// makes the whole class unusable, so each key may appear only once.
    /// </summary>
    static FaceTrackingParamInfo()
    {
        // Built in a local and stored into the field only after the last Add, so the field is
        // never seen holding a partly filled table.
        var dic = new System.Collections.Generic.Dictionary<FaceTrackingParam, MetaData>();

        // Face position ranges are -15 to 15 for X and Y but only -10 to 10 for Z.
        dic.Add(FaceTrackingParam.FacePositionX, new MetaData("FacePositionX", -15.0f, 15.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.FacePositionY, new MetaData("FacePositionY", -15.0f, 15.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.FacePositionZ, new MetaData("FacePositionZ", -10.0f, 10.0f, TrackingParameterAvailability.All));
        // Angles X and Y share -30 to 30, while Z gets the wider -90 to 90.
        dic.Add(FaceTrackingParam.FaceAngleX, new MetaData("FaceAngleX", -30.0f, 30.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.FaceAngleY, new MetaData("FaceAngleY", -30.0f, 30.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.FaceAngleZ, new MetaData("FaceAngleZ", -90.0f, 90.0f, TrackingParameterAvailability.All));
        // Expression weights here and below run from 0 to 1.
        dic.Add(FaceTrackingParam.MouthSmile, new MetaData("MouthSmile", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.MouthOpen, new MetaData("MouthOpen", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.Brows, new MetaData("Brows", 0.0f, 1.0f, TrackingParameterAvailability.All));
        // TongueOut (iOSAndAndroid) and CheekPuff and FaceAngry (iOSOnly) are the face entries
        // narrowed to fewer platforms.
        dic.Add(FaceTrackingParam.TongueOut, new MetaData("TongueOut", 0.0f, 1.0f, TrackingParameterAvailability.iOSAndAndroid));
        dic.Add(FaceTrackingParam.CheekPuff, new MetaData("CheekPuff", 0.0f, 1.0f, TrackingParameterAvailability.iOSOnly));
        dic.Add(FaceTrackingParam.FaceAngry, new MetaData("FaceAngry", 0.0f, 1.0f, TrackingParameterAvailability.iOSOnly));
        dic.Add(FaceTrackingParam.BrowLeftY, new MetaData("BrowLeftY", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.BrowRightY, new MetaData("BrowRightY", 0.0f, 1.0f, TrackingParameterAvailability.All));
        // Eye openness uses 0 to 1, but the gaze entries below are signed, -1 to 1.
        dic.Add(FaceTrackingParam.EyeOpenLeft, new MetaData("EyeOpenLeft", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.EyeOpenRight, new MetaData("EyeOpenRight", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.EyeLeftX, new MetaData("EyeLeftX", -1.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.EyeLeftY, new MetaData("EyeLeftY", -1.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.EyeRightX, new MetaData("EyeRightX", -1.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.EyeRightY, new MetaData("EyeRightY", -1.0f, 1.0f, TrackingParameterAvailability.All));
        // Mouse position is signed -1 to 1, like eye gaze.
        dic.Add(FaceTrackingParam.MousePositionX, new MetaData("MousePositionX", -1.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.MousePositionY, new MetaData("MousePositionY", -1.0f, 1.0f, TrackingParameterAvailability.All));
        // All voice-derived entries, including the combined VoiceVolumePlusMouthOpen and
        // VoiceFrequencyPlusMouthSmile, are 0 to 1 and marked All.
        dic.Add(FaceTrackingParam.VoiceVolume, new MetaData("VoiceVolume", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceFrequency, new MetaData("VoiceFrequency", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceVolumePlusMouthOpen, new MetaData("VoiceVolumePlusMouthOpen", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceFrequencyPlusMouthSmile, new MetaData("VoiceFrequencyPlusMouthSmile", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceA, new MetaData("VoiceA", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceI, new MetaData("VoiceI", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceU, new MetaData("VoiceU", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceE, new MetaData("VoiceE", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceO, new MetaData("VoiceO", 0.0f, 1.0f, TrackingParameterAvailability.All));
        dic.Add(FaceTrackingParam.VoiceSilence, new MetaData("VoiceSilence", 0.0f, 1.0f, TrackingParameterAvailability.All));
        // MouthX is the only entry marked iOSAndroidRTX.
        dic.Add(FaceTrackingParam.MouthX, new MetaData("MouthX", -1.0f, 1.0f, TrackingParameterAvailability.iOSAndroidRTX));
        // Found flags use 0 to 1.
        dic.Add(FaceTrackingParam.HandLeftFound, new MetaData("HandLeftFound", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightFound, new MetaData("HandRightFound", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.BothHandsFound, new MetaData("BothHandsFound", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        // HandDistance and both X positions start at 0, while the Y and Z positions are signed,
        // -10 to 10.
        dic.Add(FaceTrackingParam.HandDistance, new MetaData("HandDistance", 0.0f, 10.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftPositionX, new MetaData("HandLeftPositionX", 0.0f, 10.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftPositionY, new MetaData("HandLeftPositionY", -10.0f, 10.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftPositionZ, new MetaData("HandLeftPositionZ", -10.0f, 10.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightPositionX, new MetaData("HandRightPositionX", 0.0f, 10.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightPositionY, new MetaData("HandRightPositionY", -10.0f, 10.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightPositionZ, new MetaData("HandRightPositionZ", -10.0f, 10.0f, TrackingParameterAvailability.DesktopOnly));
        // Hand angles cover the full -180 to 180.
        dic.Add(FaceTrackingParam.HandLeftAngleX, new MetaData("HandLeftAngleX", -180.0f, 180.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftAngleZ, new MetaData("HandLeftAngleZ", -180.0f, 180.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightAngleX, new MetaData("HandRightAngleX", -180.0f, 180.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightAngleZ, new MetaData("HandRightAngleZ", -180.0f, 180.0f, TrackingParameterAvailability.DesktopOnly));
        // Hand openness and each finger value use 0 to 1.
        dic.Add(FaceTrackingParam.HandLeftOpen, new MetaData("HandLeftOpen", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightOpen, new MetaData("HandRightOpen", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftFinger_1_Thumb, new MetaData("HandLeftFinger_1_Thumb", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftFinger_2_Index, new MetaData("HandLeftFinger_2_Index", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftFinger_3_Middle, new MetaData("HandLeftFinger_3_Middle", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftFinger_4_Ring, new MetaData("HandLeftFinger_4_Ring", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandLeftFinger_5_Pinky, new MetaData("HandLeftFinger_5_Pinky", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightFinger_1_Thumb, new MetaData("HandRightFinger_1_Thumb", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightFinger_2_Index, new MetaData("HandRightFinger_2_Index", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightFinger_3_Middle, new MetaData("HandRightFinger_3_Middle", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightFinger_4_Ring, new MetaData("HandRightFinger_4_Ring", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));
        dic.Add(FaceTrackingParam.HandRightFinger_5_Pinky, new MetaData("HandRightFinger_5_Pinky", 0.0f, 1.0f, TrackingParameterAvailability.DesktopOnly));

        // MocopiConnected is 0 to 1, and the head and hip angles that follow are -30 to 30.
        dic.Add(FaceTrackingParam.MocopiConnected, new MetaData("MocopiConnected", 0.0f, 1.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiHipAngleZ, new MetaData("MocopiHipAngleZ", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiAngleX, new MetaData("MocopiAngleX", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiAngleY, new MetaData("MocopiAngleY", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiAngleZ, new MetaData("MocopiAngleZ", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));

        // Body angles are -10 to 10 and body positions -1 to 1, much narrower than the limb
        // angles.
        dic.Add(FaceTrackingParam.MocopiBodyAngleX, new MetaData("MocopiBodyAngleX", -10.0f, 10.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiBodyAngleY, new MetaData("MocopiBodyAngleY", -10.0f, 10.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiBodyAngleZ, new MetaData("MocopiBodyAngleZ", -10.0f, 10.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiBodyPositionX, new MetaData("MocopiBodyPositionX", -1.0f, 1.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiBodyPositionY, new MetaData("MocopiBodyPositionY", -1.0f, 1.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiBodyPositionZ, new MetaData("MocopiBodyPositionZ", -1.0f, 1.0f, TrackingParameterAvailability.RequiresMocopi));

        // Across the arm entries, the Y axis uses -90 to 90 and the X and Z axes use -180 to 180.
        dic.Add(FaceTrackingParam.MocopiUpperArmLeftAngleY, new MetaData("MocopiUpperArmLeftAngleY", -90.0f, 90.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiUpperArmLeftAngleZ, new MetaData("MocopiUpperArmLeftAngleZ", -180.0f, 180.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiUpperArmRightAngleY, new MetaData("MocopiUpperArmRightAngleY", -90.0f, 90.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiUpperArmRightAngleZ, new MetaData("MocopiUpperArmRightAngleZ", -180.0f, 180.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerArmLeftAngleX, new MetaData("MocopiLowerArmLeftAngleX", -180.0f, 180.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerArmLeftAngleY, new MetaData("MocopiLowerArmLeftAngleY", -90.0f, 90.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerArmLeftAngleZ, new MetaData("MocopiLowerArmLeftAngleZ", -180.0f, 180.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerArmRightAngleX, new MetaData("MocopiLowerArmRightAngleX", -180.0f, 180.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerArmRightAngleY, new MetaData("MocopiLowerArmRightAngleY", -90.0f, 90.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerArmRightAngleZ, new MetaData("MocopiLowerArmRightAngleZ", -180.0f, 180.0f, TrackingParameterAvailability.RequiresMocopi));
        // All leg angles share -30 to 30.
        dic.Add(FaceTrackingParam.MocopiUpperLegLeftAngleY, new MetaData("MocopiUpperLegLeftAngleY", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiUpperLegLeftAngleZ, new MetaData("MocopiUpperLegLeftAngleZ", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiUpperLegRightAngleY, new MetaData("MocopiUpperLegRightAngleY", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiUpperLegRightAngleZ, new MetaData("MocopiUpperLegRightAngleZ", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerLegLeftAngleY, new MetaData("MocopiLowerLegLeftAngleY", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerLegLeftAngleZ, new MetaData("MocopiLowerLegLeftAngleZ", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerLegRightAngleY, new MetaData("MocopiLowerLegRightAngleY", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));
        dic.Add(FaceTrackingParam.MocopiLowerLegRightAngleZ, new MetaData("MocopiLowerLegRightAngleZ", -30.0f, 30.0f, TrackingParameterAvailability.RequiresMocopi));

        // Sticks and the D-pad are signed, -1 to 1, while stick presses are 0 to 1.
        dic.Add(FaceTrackingParam.ControllerStickLeftX, new MetaData("ControllerStickLeftX", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerStickLeftY, new MetaData("ControllerStickLeftY", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerStickRightX, new MetaData("ControllerStickRightX", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerStickRightY, new MetaData("ControllerStickRightY", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerStickPressLeft, new MetaData("ControllerStickPressLeft", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerStickPressRight, new MetaData("ControllerStickPressRight", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerDPadX, new MetaData("ControllerDPadX", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerDPadY, new MetaData("ControllerDPadY", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        // Single buttons, shoulders, triggers, option, home and touch pad press all use 0 to 1.
        dic.Add(FaceTrackingParam.ControllerTriangle, new MetaData("ControllerTriangle", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerCross, new MetaData("ControllerCross", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerSquare, new MetaData("ControllerSquare", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerCircle, new MetaData("ControllerCircle", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerShoulderLeft, new MetaData("ControllerShoulderLeft", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerShoulderRight, new MetaData("ControllerShoulderRight", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTriggerLeft, new MetaData("ControllerTriggerLeft", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTriggerRight, new MetaData("ControllerTriggerRight", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerOptionLeft, new MetaData("ControllerOptionLeft", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerOptionRight, new MetaData("ControllerOptionRight", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerHome, new MetaData("ControllerHome", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTouchPadPress, new MetaData("ControllerTouchPadPress", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerButtonsAnyLeft, new MetaData("ControllerButtonsAnyLeft", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerButtonsAnyRight, new MetaData("ControllerButtonsAnyRight", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        // Button counts go up to 4 rather than 1.
        dic.Add(FaceTrackingParam.ControllerButtonCountLeft, new MetaData("ControllerButtonCountLeft", 0.0f, 4.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerButtonCountRight, new MetaData("ControllerButtonCountRight", 0.0f, 4.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerLean, new MetaData("ControllerLean", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        // ThumbPos ranges 0 to 3 and FingerPos 0 to 2.
        dic.Add(FaceTrackingParam.ControllerThumbPosLeft, new MetaData("ControllerThumbPosLeft", 0.0f, 3.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerThumbPosRight, new MetaData("ControllerThumbPosRight", 0.0f, 3.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerFingerPosLeft, new MetaData("ControllerFingerPosLeft", 0.0f, 2.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerFingerPosRight, new MetaData("ControllerFingerPosRight", 0.0f, 2.0f, TrackingParameterAvailability.RequiresController));
        // Touch count runs 0 to 2. Each finger's Active entry has its own range: Left is 0 to 1
        // and Right is -1 to 1.
        dic.Add(FaceTrackingParam.ControllerTouchPadTouchCount, new MetaData("ControllerTouchPadTouchCount", 0.0f, 2.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTouchPadFingerLeftActive, new MetaData("ControllerTouchPadFingerLeftActive", 0.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTouchPadFingerRightActive, new MetaData("ControllerTouchPadFingerRightActive", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        // Touch pad finger coordinates are signed, -1 to 1.
        dic.Add(FaceTrackingParam.ControllerTouchPadFingerLeftX, new MetaData("ControllerTouchPadFingerLeftX", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTouchPadFingerLeftY, new MetaData("ControllerTouchPadFingerLeftY", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTouchPadFingerRightX, new MetaData("ControllerTouchPadFingerRightX", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerTouchPadFingerRightY, new MetaData("ControllerTouchPadFingerRightY", -1.0f, 1.0f, TrackingParameterAvailability.RequiresController));
        // Orientation angles share -60 to 60.
        dic.Add(FaceTrackingParam.ControllerOrientationX, new MetaData("ControllerOrientationX", -60f, 60f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerOrientationY, new MetaData("ControllerOrientationY", -60f, 60f, TrackingParameterAvailability.RequiresController));
        dic.Add(FaceTrackingParam.ControllerOrientationZ, new MetaData("ControllerOrientationZ", -60f, 60f, TrackingParameterAvailability.RequiresController));

        // Publishes the completed table.
        paramNameDictionary = dic;
    }

    /// <summary>
    /// Returns the stored availability for a parameter, or None when it has no entry. Unlike
    /// GetMetaData, this never throws for UnknownParameter or unnamed numbers.
    /// </summary>
    public static TrackingParameterAvailability GetAvailablePlatforms(FaceTrackingParam param)
    {
        // Guards the indexer below. UnknownParameter, or a cast value like (FaceTrackingParam)200,
        // would otherwise raise KeyNotFoundException.
        if (!paramNameDictionary.ContainsKey(param))
        {
            return TrackingParameterAvailability.None;
        }

        return paramNameDictionary[param].availability;
    }

    /// <summary>
    /// Reports whether a string names a parameter in the table. Matching is case-insensitive and
    /// goes through Enum.TryParse rather than the stored name fields.
    /// </summary>
    public static bool IsDefaultInputParam(string parameterName)
    {
        FaceTrackingParam param;
        // With ignoreCase true, "mouthopen" parses to MouthOpen. Numeric text also parses: "8"
        // gives MouthOpen, "0" gives UnknownParameter and "200" gives an unnamed value.
        if (parameterName != null && System.Enum.TryParse(parameterName, true, out param))
        {
            // Rejects what TryParse accepts but the table lacks. "0" fails here because
            // UnknownParameter has no key, and so does "200"; "8" passes and returns true.
            if (paramNameDictionary.ContainsKey(param))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the enum member whose stored name equals the string exactly, by an ordinal,
    /// case-sensitive comparison. So GetParam("mouthopen") returns UnknownParameter even though
    /// IsDefaultInputParam("mouthopen") is true, and numeric strings never match.
    /// </summary>
    public static FaceTrackingParam GetParam(string parameterName)
    {
        // Linear scan over all 127 entries. Dictionary enumeration order is unspecified, but the
        // names are unique, so at most one entry can match.
        foreach (var kvp in paramNameDictionary)
        {
            // The call is made on the stored name, which is non-null for every entry, so a null
            // parameterName simply compares unequal rather than throwing.
            if (kvp.Value.name.Equals(parameterName))
            {
                return kvp.Key;
            }
        }

        // Returned for null, unmatched or wrongly cased names.
        return FaceTrackingParam.UnknownParameter;
    }

    /// <summary>
    /// Returns the shared stored record for a parameter, or null for UnknownParameter. There is no
    /// ContainsKey check, so an unnamed value such as (FaceTrackingParam)200 throws
    /// KeyNotFoundException instead of returning null.
    /// </summary>
    public static MetaData GetMetaData(FaceTrackingParam faceTrackingParam)
    {
        // Only UnknownParameter is screened out before indexing; callers must check the result for
        // null before reading min, max or value.
        return !faceTrackingParam.Equals(FaceTrackingParam.UnknownParameter) ? paramNameDictionary[faceTrackingParam] : null;
    }
}
