/*
 * Converts each frame of body-capture data, whether raw bone rotations and translations or a
 * HumanPose with its bone dictionaries, into smoothed avatar parameters written to SpecialParams.
 * The NewDataArrivedFromMocopi overloads copy the frame into the shared bone dictionaries,
 * precompute chained torso and upper-arm rotations, and then run the calc methods in a fixed
 * order. Each calc method derives angles from those rotations and sends them through setParam,
 * which fades and smooths them per parameter. MocopiConnected starts a timed fade that LateUpdate
 * advances. While disconnected, LateUpdate writes plain head-tracking values into the head and
 * body angle parameters instead.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton component; left-side bones drive the Right parameters and right-side bones drive the
/// Left parameters throughout, so the output is mirrored.
/// </summary>
public class VTSMocopiParamController : SingletonMonoBehaviour<VTSMocopiParamController>
{
    #region LogTagAndSmoothingValue
    public const string LOG_TAG = "[Mocopi]";
    /// <summary>
    /// Per-frame fraction of the remaining angular gap that setParam closes; 0.01 is very slow and
    /// 0.99 nearly snaps to the target.
    /// </summary>
    [Range (0.01f, 0.99f)]
    public float MOCOPI_SMOOTHING;
    /// <summary>
    /// Fade-in time is also reused in precalculateTorsoAndArmRotations as a 0.3 slerp weight for
    /// the de-yawed hip rotation.
    /// </summary>
    private const float MOCOPI_CONNECTION_FADE_TIME_IN = 0.3f;
    private const float MOCOPI_CONNECTION_FADE_TIME_OUT = 1.4f;
    #endregion
    #region MocopiParameterLists
    /// <summary>
    /// Every parameter this controller may drive; LateUpdate walks this list while fading out after
    /// a disconnect.
    /// </summary>
    private List<FaceTrackingParamInfo.FaceTrackingParam> allMocopiParams = new List<FaceTrackingParamInfo.FaceTrackingParam>() {
        FaceTrackingParamInfo.FaceTrackingParam.MocopiConnected,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiHipAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleX,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleX,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionX,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmLeftAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmLeftAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmRightAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmRightAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleX,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleX,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegLeftAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegLeftAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegRightAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegRightAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegLeftAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegLeftAngleZ,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegRightAngleY,
        FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegRightAngleZ,
    };
    #endregion
    #region LocalVariableDeclaration
    /// <summary>
    /// Last smoothed output per parameter, used by smoothAngle as the starting point for the next
    /// step; an entry is created the first time a parameter is set.
    /// </summary>
    private Dictionary<FaceTrackingParamInfo.FaceTrackingParam, float> smoothedParams = new Dictionary<FaceTrackingParamInfo.FaceTrackingParam, float>();

    /// <summary>
    /// Latest frame per bone, overwritten key by key so bones absent from a frame keep their
    /// previous values.
    /// </summary>
    private SerializableDictionary<MocopiBoneID, Quaternion> rotations = new SerializableDictionary<MocopiBoneID, Quaternion>();
    private SerializableDictionary<MocopiBoneID, Vector3> translations = new SerializableDictionary<MocopiBoneID, Vector3>();
    /// <summary>
    /// Euler angles per bone in the -180..180 range, so a small negative tilt reads as, for
    /// example, -5 rather than 355.
    /// </summary>
    private SerializableDictionary<MocopiBoneID, Vector3> rotationsNormalized = new SerializableDictionary<MocopiBoneID, Vector3>();
    /// <summary>
    /// Filled only by the HumanPose overload, for muscle indices 0 to 54.
    /// </summary>
    private SerializableDictionary<MuscleID, float> muscles = new SerializableDictionary<MuscleID, float>();
    private SerializableDictionary<MuscleID, float> muscleDegrees = new SerializableDictionary<MuscleID, float>();

    /// <summary>
    /// Filled once per frame by precalculateTorsoAndArmRotations and stay identity until a frame
    /// with more than 10 rotations arrives.
    /// </summary>
    private Quaternion torsoRotation_precalculated = Quaternion.identity;
    private Quaternion torsoRotation_precalculated_30PercentWaist = Quaternion.identity;
    private Quaternion leftUpperArmRotation_precalculated = Quaternion.identity;
    private Quaternion rightUpperArmRotation_precalculated = Quaternion.identity;

    //Blendshape connection management vars
    private bool currentlyConnected = false;
    /// <summary>
    /// True from a connection change until stopConnectDisconnectFade runs 7.9 seconds later;
    /// LateUpdate advances the fade only while it is set.
    /// </summary>
    [SerializeField] private bool fadingConnectedDisconnected = false;
    /// <summary>
    /// Multiplier from 0 to 1 applied to every target in smoothAngle; its Target and SmoothTime are
    /// set by MocopiConnected.
    /// </summary>
    private FadeFloat connectDisconnectFade = new FadeFloat(MOCOPI_CONNECTION_FADE_TIME_IN, 0f);
    /// <summary>
    /// Inspector mirror of the fade value, written only for display.
    /// </summary>
    [SerializeField, Range(0,1)]private float currentConnectionFade_DEBUG = 0;
    #endregion

    /// <summary>
    /// Shared parameter store; it is read and written on every frame and during the fade, so it
    /// must be assigned before LateUpdate first runs.
    /// </summary>
    public SpecialParameters SpecialParams = null;

    void Awake()
    {
        InitializeSingleton(this);
    }

    /// <summary>
    /// Runs after the regular updates each frame, so the fade and head-tracking values are set
    /// after that frame's other updates.
    /// </summary>
    void LateUpdate() {
        // During the fade after a disconnect, each body parameter's stored value is scaled by the
        // fade value and written back, so it shrinks towards 0 frame by frame.
        if(fadingConnectedDisconnected) {
            connectDisconnectFade.Update();
            currentConnectionFade_DEBUG = connectDisconnectFade.Value;
            if(!currentlyConnected) {
                foreach(FaceTrackingParamInfo.FaceTrackingParam param in allMocopiParams) {
                    float blendshapesValue; float newVal;
                    // A parameter with no stored value is driven towards 0 directly.
                    if(SpecialParams.TryGetFaceSpecialParameterValue(param, out blendshapesValue)) {
                        // setParam multiplies by the fade value again in smoothAngle, so the fade
                        // is applied twice; at a fade of 0.5 a stored 20 targets 5.
                        newVal = blendshapesValue * connectDisconnectFade.Value;
                    } else {
                        newVal = 0;
                    }
                    // The six head and body angles are left out here, because the block below
                    // writes them from head tracking on every disconnected frame.
                    if(param != FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleX
                    && param != FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleY
                    && param != FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleZ
                    && param != FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleX
                    && param != FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleY
                    && param != FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleZ
                    ) {
                        setParam(param, newVal);
                    }
                }
            }
        }
        // Disconnected frames feed ordinary head tracking into the same parameters, so they stay
        // smoothed and continuous with the captured values.
        if(!currentlyConnected) {
            //when not connected tho, we still add normal head tracking values
            //so we have them smooth if needed and such
            float prevConFade = connectDisconnectFade.Value;
            // Forcing the fade to 1 stops smoothAngle from scaling these values; the saved value
            // is restored so the fade itself is not disturbed.
            connectDisconnectFade.Value = 1;
            // Head angles get 1.25 times the tracking value and body angles a tenth of that; a
            // tracking x of 20 gives AngleX 25 and BodyAngleX 2.5.
            setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleX, 1.25f*normalHeadTracking.x);
            setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleY, 1.25f*normalHeadTracking.y);
            setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleZ, 1.25f*normalHeadTracking.z);
            setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleX, 1.25f*normalHeadTracking.x/10);
            setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleY, 1.25f*normalHeadTracking.y/10);
            setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleZ, 1.25f*normalHeadTracking.z/10);
            connectDisconnectFade.Value = prevConFade;
        }
    }

    /// <summary>
    /// Scales the target by the connection fade, then moves the stored value a fraction 'smoothing'
    /// of the shortest signed angular distance towards it. A parameter seen for the first time
    /// starts at its target. Example with smoothing 0.1: current 170 and target -170 give
    /// DeltaAngle 20, so the result is 172. The value does not swing 34 degrees the long way round.
    /// Non-angle values such as positions go through the same path, which suits them only while
    /// they stay within -180..180.
    /// </summary>
    private float smoothAngle(float target, FaceTrackingParamInfo.FaceTrackingParam paramName, float smoothing = 0.1f) {
        target = target * connectDisconnectFade.Value;
        float current;
        if (!smoothedParams.TryGetValue(paramName, out current)) {
            current = target;
        }
        float difference = Mathf.DeltaAngle(current, target);
        current += difference*smoothing;
        // Keeps the stored value in range so repeated steps across the ±180 seam don't grow
        // without bound.
        current = normalizeAngle(current);
        smoothedParams[paramName] = current; //update dictionary
        return current;
    }
    
    /// <summary>
    /// C# % keeps the sign of the dividend, so the result is wrapped into -180..180 from either
    /// side; 190 gives -170, -190 gives 170, and 540 gives 180, which is left as is.
    /// </summary>
    private float normalizeAngle(float angle) {
        angle = angle%360;
        if(angle > 180) { angle -= 360; }
        if(angle < -180) { angle += 360; }
        return angle;
    }

    private Vector3 normalizeEuler(Vector3 euler) {
        return new Vector3(normalizeAngle(euler.x), normalizeAngle(euler.y), normalizeAngle(euler.z));
    }

    /// <summary>
    /// Returns the z component of the unit vector times its horizontal length sqrt(1 - y²): 1 when
    /// pointing straight along +z, near 0 when pointing sideways or vertically. For (0, 0.6, 0.8)
    /// it gives 0.8 × 0.8 = 0.64. The double negation (-1 times the dot with -forward) reduces to
    /// plain z.
    /// </summary>
    private float getFacingScreenPlusMinusOne(Vector3 vectorDirection) {
        //get the vector direction you want in world space and put it into get player facing
        vectorDirection.Normalize();
        Vector3 flatVector = -Vector3.forward;
        float plusMinusOneX = Vector3.Dot(vectorDirection, flatVector);
        float vertical = Vector3.Dot(vectorDirection, Vector3.down);

        float faceScreen = -1 * plusMinusOneX * Mathf.Sqrt(1 - vertical*vertical);
        return faceScreen;
    }

    /// <summary>
    /// Mirror of getFacingScreenPlusMinusOne for height: y times sqrt(1 - z²), so (0, 0.6, 0.8)
    /// gives 0.6 × 0.6 = 0.36 and a vector along ±z gives 0.
    /// </summary>
    private float getFacingUpPlusMinusOne(Vector3 vectorDirection) {
        //get the vector direction you want in world space and put it into get player facing
        vectorDirection.Normalize();
        Vector3 flatVector = Vector3.up;
        float plusMinusOneX = Vector3.Dot(vectorDirection, flatVector);
        float horizontal = Vector3.Dot(vectorDirection, Vector3.forward);

        float faceScreen = plusMinusOneX * Mathf.Sqrt(1 - horizontal*horizontal);
        return faceScreen;
    }

    /// <summary>
    /// Maps a muscle value from -1..1 onto that muscle's default degree range: -1 gives the default
    /// min, 0 the midpoint, and 1 the default max. A null array or an out-of-range index yields 0
    /// rather than throwing.
    /// </summary>
    private float getMuscleDegrees(float[] muscleArray, int muscleId) {
        if(muscleArray == null || muscleId >= muscleArray.Length || muscleId <= -1)
            return 0;
        float dof = muscleArray[muscleId];
        float rotationMin = HumanTrait.GetMuscleDefaultMin(muscleId);
        float rotationMax = HumanTrait.GetMuscleDefaultMax(muscleId);
        float mappedDOF = (dof + 1) / 2;
        float rotation = Mathf.Lerp(rotationMin, rotationMax, mappedDOF);

        return rotation;
    }

    /// <summary>
    /// Single path for every computed value: fade, smooth and then store, so the same parameter can
    /// be written several times a frame and each write moves it one step further.
    /// </summary>
    private void setParam(FaceTrackingParamInfo.FaceTrackingParam paramToSet, float valueToSet) {
        float smoothedValue = smoothAngle(valueToSet, paramToSet, MOCOPI_SMOOTHING);
        SpecialParams.TryAddValue(paramToSet, smoothedValue);
    }

    /// <summary>
    /// Walks boneTranslations' keys and reads boneRotations with the same key, so every translated
    /// bone must also have a rotation or the lookup throws. eulerAngles come in 0..360 and are
    /// wrapped into -180..180 before storing.
    /// </summary>
    private void fillDictionaries(HumanPose currentPose, Dictionary<MocopiBoneID, Vector3> boneTranslations, Dictionary<MocopiBoneID, Quaternion> boneRotations) {
        foreach(KeyValuePair<MocopiBoneID, Vector3> entry in boneTranslations) {
            translations[entry.Key] = boneTranslations[entry.Key];
            rotations[entry.Key] = boneRotations[entry.Key];
            rotationsNormalized[entry.Key] = normalizeEuler(boneRotations[entry.Key].eulerAngles);
        }
        // Must run after the dictionaries are filled and before any calc method, because the calc
        // methods use the chained rotations computed here.
        precalculateTorsoAndArmRotations();
        for(int i = 0; i < currentPose.muscles.Length; i++) {
            // Only muscle indices 0 to 54 are kept; any further entries in the pose are skipped.
            if(i > 54)
                continue;
            muscles[(MuscleID)i] = currentPose.muscles[i];
            muscleDegrees[(MuscleID)i] = getMuscleDegrees(currentPose.muscles, i);
        }
    }

    /// <summary>
    /// Same as the HumanPose overload but takes the normalized Euler angles as supplied in each
    /// bone's data, and leaves the muscle dictionaries untouched.
    /// </summary>
    private void fillDictionaries(Dictionary<MocopiBoneID, MocopiBoneData> bones) {
        foreach(KeyValuePair<MocopiBoneID, MocopiBoneData> entry in bones) {
            translations[entry.Key] = bones[entry.Key].Translation;
            rotations[entry.Key] = bones[entry.Key].Rotation;
            rotationsNormalized[entry.Key] = bones[entry.Key].EulerNormalized;
        }
        precalculateTorsoAndArmRotations();
    }

    /// <summary>
    /// Chains local rotations from parent to child so later methods work in the torso's frame
    /// rather than per bone. Frames with 10 or fewer rotations leave the previous results
    /// unchanged. Otherwise root, torso_1 to torso_7, both shoulders and both upper arms must all
    /// be present, or the dictionary lookup throws.
    /// </summary>
    private void precalculateTorsoAndArmRotations() {
        //once right here, precalculate the torso rotation for basically all future calculations, etc
        if(rotations.Count > 10) {
            //this is for hip z extra strong
            Quaternion rootRot = rotations[MocopiBoneID.root];
            // Keeps the root's X and Z Euler angles and drops its yaw, so turning around doesn't
            // count as leaning.
            Quaternion removedHipRot = Quaternion.Euler(rootRot.eulerAngles.x,0,rootRot.eulerAngles.z);

            torsoRotation_precalculated = 
                rotations[MocopiBoneID.torso_1] *
                rotations[MocopiBoneID.torso_2] *
                rotations[MocopiBoneID.torso_3] *
                rotations[MocopiBoneID.torso_4] *
                rotations[MocopiBoneID.torso_5] *
                rotations[MocopiBoneID.torso_6] *
                rotations[MocopiBoneID.torso_7];

            // Blends 0.3 of the de-yawed hip rotation in front of the torso chain.
            torsoRotation_precalculated_30PercentWaist = 
                Quaternion.Slerp(Quaternion.identity, removedHipRot, MOCOPI_CONNECTION_FADE_TIME_IN)
                * 
                torsoRotation_precalculated;
                
            // The upper-arm chains include the torso, so arm angles follow the upper body, not
            // just the shoulder joint.
            leftUpperArmRotation_precalculated = 
                torsoRotation_precalculated *
                rotations[MocopiBoneID.l_shoulder] *
                rotations[MocopiBoneID.l_up_arm];
            rightUpperArmRotation_precalculated = 
                torsoRotation_precalculated *
                rotations[MocopiBoneID.r_shoulder] *
                rotations[MocopiBoneID.r_up_arm];
        }
    }

    /// <summary>
    /// Ignores repeated reports of the same state, so the fade and timer restart only on a real
    /// change. The connected flag is stored directly without smoothing, while the fade runs in 0.3
    /// s in and 1.4 s out.
    /// </summary>
    public void MocopiConnected(bool isConnected) {
        if(isConnected == currentlyConnected)
            return;
        currentlyConnected = isConnected;
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MocopiConnected, currentlyConnected ? 1 : 0);
        fadingConnectedDisconnected = true;
        connectDisconnectFade.Target = currentlyConnected ? 1 : 0;
        connectDisconnectFade.SmoothTime = currentlyConnected ? MOCOPI_CONNECTION_FADE_TIME_IN : MOCOPI_CONNECTION_FADE_TIME_OUT;
        // Cancelling first means only the latest change's 7.9 second timer ends the fade; rapid
        // toggles don't end it early.
        CancelInvoke(nameof(stopConnectDisconnectFade));
        Invoke(nameof(stopConnectDisconnectFade), 7.9f);
    }

    /// <summary>
    /// Ends the fade by snapping the fade value to its target, so any remaining partial value
    /// becomes exactly 0 or 1.
    /// </summary>
    private void stopConnectDisconnectFade() {
        fadingConnectedDisconnected = false;
        connectDisconnectFade.Target = currentlyConnected ? 1 : 0;
        connectDisconnectFade.Value = currentlyConnected ? 1 : 0;
        currentConnectionFade_DEBUG = connectDisconnectFade.Value;
    }

    /// <summary>
    /// Static, so the latest head-tracking values are shared by all instances; they are only
    /// consumed by LateUpdate while disconnected.
    /// </summary>
    private static Vector3 normalHeadTracking = new Vector3(0,0,0);
    public void SetNormalHeadXYZ(float xTrackingVal, float yTrackingVal, float zTrackingVal) {
        normalHeadTracking.x = xTrackingVal;
        normalHeadTracking.y = yTrackingVal;
        normalHeadTracking.z = zTrackingVal;
    }

    /// <summary>
    /// Frames that arrive while disconnected are dropped, so stored values freeze until the
    /// connection returns. Order matters: the dictionaries fill first, and calcHead runs before
    /// calcBody, which reads the head angle parameters back from SpecialParams.
    /// </summary>
    public void NewDataArrivedFromMocopi(Dictionary<MocopiBoneID, MocopiBoneData> bones) {
        if(!currentlyConnected)
            return;
        fillDictionaries(bones);
        calcPosition();
        calcHead();
        calcHips();
        calcBody();
        calcLeftArm();
        calcRightArm();
        calcHands();
        calcLegs();
    }

    /// <summary>
    /// HumanPose variant that also fills the muscle dictionaries; otherwise the same
    /// drop-if-disconnected check and calc order.
    /// </summary>
    public void NewDataArrivedFromMocopi(HumanPose currentPose, Dictionary<MocopiBoneID, Vector3> boneTranslations, Dictionary<MocopiBoneID, Quaternion> boneRotations) {
        if(!currentlyConnected)
            return;
        fillDictionaries(currentPose, boneTranslations, boneRotations);
        calcPosition();
        calcHead();
        calcHips();
        calcBody();
        calcLeftArm();
        calcRightArm();
        calcHands();
        calcLegs();
    }

    private void calcHips() {
        // Root roll is amplified 2.2 times and passed through ClampBetween(-30, 30); a 10 degree
        // root roll gives 22.
        float zHipBalance = (rotationsNormalized[MocopiBoneID.root].z * 2.2f).ClampBetween(-30, 30);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiHipAngleZ, zHipBalance);
    }

    private void calcPosition() {
        // Root translation times 1.2, with Y first shifted down by 1, so a hip height of 1.5 gives
        // 0.6 and a hip height of 1 gives 0.
        Vector3 hipPosition = translations[MocopiBoneID.root];
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionX, hipPosition.x*1.2f);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionY, (hipPosition.y-1)*1.2f);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionZ, hipPosition.z*1.2f);
    }

    private void calcHead()
    {
        // Chains torso, both neck bones and head, so the resulting angles describe the head's
        // absolute orientation including body lean.
        Quaternion headRotation = torsoRotation_precalculated *
                                rotations[MocopiBoneID.neck_1] *
                                rotations[MocopiBoneID.neck_2] *
                                rotations[MocopiBoneID.head];
        Vector3 direction = headRotation * Vector3.forward;
        Vector3 right = headRotation * Vector3.right;
        Vector3 up = headRotation * Vector3.up;

        // Roll from where the head's up axis points in the X/Y plane, yaw from forward in X/Z, and
        // pitch from forward in Y/Z; an unrotated head gives 0 for all three.
        float headTiltAngle = Mathf.Atan2(up.x, up.y) * Mathf.Rad2Deg;
        headTiltAngle = normalizeAngle(headTiltAngle);
        float horizontalAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        horizontalAngle = normalizeAngle(horizontalAngle);
        float verticalAngle = Mathf.Atan2(direction.y, direction.z) * Mathf.Rad2Deg;
        verticalAngle = normalizeAngle(verticalAngle);

        // All three head angles are scaled to 70 percent.
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleX, horizontalAngle*0.7f);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleY, verticalAngle*0.7f);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleZ, headTiltAngle*0.7f);
    }

    private void calcHands() {
        // Forearm orientation is the precomputed upper-arm chain plus lower arm and hand, so the
        // result follows the whole arm.
        Quaternion leftLowerArmRot = leftUpperArmRotation_precalculated
                                * rotations[MocopiBoneID.l_low_arm]
                                * rotations[MocopiBoneID.l_hand];
        
        //LeftLowerArm X
        float handUpDirection = getFacingScreenPlusMinusOne(leftLowerArmRot * -Vector3.up);
        // Atan2 of the screen-facing amount of the hand's forward axis against that of its down
        // axis gives a twist-like angle, which is then negated.
        float handStretchDirection = getFacingScreenPlusMinusOne(leftLowerArmRot * Vector3.forward);
        float leftLowerArmX = Mathf.Atan2(handStretchDirection, handUpDirection) * Mathf.Rad2Deg;
        leftLowerArmX = -normalizeAngle(leftLowerArmX);
        // Left bones drive the Right parameter, matching the mirroring in calcLeftArm.
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleX, leftLowerArmX);

        //right arm
        Quaternion rightLowerArmRot = rightUpperArmRotation_precalculated
                                * rotations[MocopiBoneID.r_low_arm]
                                * rotations[MocopiBoneID.r_hand];
        
        //RightLowerArm X
        handUpDirection = getFacingScreenPlusMinusOne(rightLowerArmRot * -Vector3.up);
        // Same computation for the right side, written to the Left parameter.
        handStretchDirection = getFacingScreenPlusMinusOne(rightLowerArmRot * Vector3.forward);
        float rightLowerArmX = Mathf.Atan2(handStretchDirection, handUpDirection) * Mathf.Rad2Deg;
        rightLowerArmX = -normalizeAngle(rightLowerArmX);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleX, rightLowerArmX);
    }

    /// <summary>
    /// Each angle comes from the precomputed upper-arm chain; lower-arm Z is taken relative to the
    /// upper arm so only the elbow bend remains.
    /// </summary>
    private void calcLeftArm() {
        //LeftUpperArm Z
        Vector3 leftUpperArmLocalDirection = leftUpperArmRotation_precalculated * Quaternion.Euler(0,-90,0) * Vector3.forward; //right
        // The forward axis turned -90 degrees about Y is (-1, 0, 0) before the chain, so an
        // unrotated arm gives Atan2(-1, 0) = -90 and, after the +180 shift, 90.
        float leftUpperArmZ = Mathf.Atan2(leftUpperArmLocalDirection.x, leftUpperArmLocalDirection.y) * Mathf.Rad2Deg;
        leftUpperArmZ = normalizeAngle(leftUpperArmZ+180);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmRightAngleZ, leftUpperArmZ);

        //LeftLowerArm Z
        Vector3 leftLowerArmLocalDirection = leftUpperArmRotation_precalculated * rotations[MocopiBoneID.l_low_arm] * Quaternion.Euler(0,-90,0) * Vector3.forward; //right
        float leftLowerArmZ = Mathf.Atan2(leftLowerArmLocalDirection.x, leftLowerArmLocalDirection.y) * Mathf.Rad2Deg;
        // Subtracting the upper-arm Z leaves the elbow's own bend; with an unrotated lower arm,
        // -90 - 90 + 180 gives 0.
        leftLowerArmZ = normalizeAngle(leftLowerArmZ - leftUpperArmZ + 180);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleZ, leftLowerArmZ);

        //LeftUpperArm Y
        Vector3 leftShoulderOutstretch = leftUpperArmRotation_precalculated * -Vector3.right;
        float leftShoulderOutstretchFaceScreen = getFacingScreenPlusMinusOne(leftShoulderOutstretch);
        // Screen-facing amount of the arm's outward axis times 90, plus a 10 degree offset, so an
        // arm held straight out sideways gives 10.
        float leftShoulderY = leftShoulderOutstretchFaceScreen*90;
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmRightAngleY, leftShoulderY + 10f);
        
        //LeftLowerArm Y
        Vector3 leftLowerArmOutstretch = leftUpperArmRotation_precalculated * rotations[MocopiBoneID.l_low_arm] * -Vector3.right;
        float leftLowerArmOutstretchFaceScreen = getFacingScreenPlusMinusOne(leftLowerArmOutstretch);
        float leftLowerArmY = leftLowerArmOutstretchFaceScreen*90;
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleY, leftLowerArmY + 10f);
    }

    private void calcRightArm() {
        //RightUpperArm Z
        Vector3 rightUpperArmLocalDirection = rightUpperArmRotation_precalculated * Quaternion.Euler(0,90,0) * Vector3.forward; //left
        float rightUpperArmZ = Mathf.Atan2(rightUpperArmLocalDirection.x, rightUpperArmLocalDirection.y) * Mathf.Rad2Deg;
        rightUpperArmZ = normalizeAngle(-rightUpperArmZ+180);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmLeftAngleZ, rightUpperArmZ);

        //RightLowerArm Z
        Vector3 rightLowerArmLocalDirection = rightUpperArmRotation_precalculated * rotations[MocopiBoneID.r_low_arm] * Quaternion.Euler(0,90,0) * Vector3.forward; //left
        float rightLowerArmZ = Mathf.Atan2(rightLowerArmLocalDirection.x, rightLowerArmLocalDirection.y) * Mathf.Rad2Deg;
        // The upper-arm Z is subtracted as on the left; an unrotated lower arm gives -90 - 90 +
        // 180 = 0.
        rightLowerArmZ = normalizeAngle(-rightLowerArmZ - rightUpperArmZ + 180);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleZ, rightLowerArmZ);

        //RightUpperArm Y
        Vector3 rightShoulderOutstretch = rightUpperArmRotation_precalculated * -Vector3.left;
        float rightShoulderOutstretchFaceScreen = getFacingScreenPlusMinusOne(rightShoulderOutstretch);
        float rightShoulderY = rightShoulderOutstretchFaceScreen*90;
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmLeftAngleY, rightShoulderY + 10f);
        
        //RightLowerArm Y
        Vector3 rightLowerArmOutstretch = rightUpperArmRotation_precalculated * rotations[MocopiBoneID.r_low_arm] * -Vector3.left;
        float rightLowerArmOutstretchFaceScreen = getFacingScreenPlusMinusOne(rightLowerArmOutstretch);
        float rightLowerArmY = rightLowerArmOutstretchFaceScreen*90;
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleY, rightLowerArmY + 10f);
    }

    /// <summary>
    /// Same angle extraction as calcHead but on the torso chain only, then blended with the head
    /// angles already stored this frame.
    /// </summary>
    private void calcBody()
    {
        Quaternion bodyRotation = torsoRotation_precalculated;
        Vector3 direction = bodyRotation * Vector3.forward;
        Vector3 right = bodyRotation * Vector3.right;
        Vector3 up = bodyRotation * Vector3.up;

        float headTiltAngle = Mathf.Atan2(up.x, up.y) * Mathf.Rad2Deg;
        headTiltAngle = normalizeAngle(headTiltAngle);
        float horizontalAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        horizontalAngle = normalizeAngle(horizontalAngle);
        float verticalAngle = Mathf.Atan2(direction.y, direction.z) * Mathf.Rad2Deg;
        verticalAngle = normalizeAngle(verticalAngle);

        //correct with head movement, but less
        float headX; SpecialParams.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleX, out headX);
        float headY; SpecialParams.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleY, out headY);
        float headZ; SpecialParams.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleZ, out headZ);
        // Yaw is 0.4 of the torso's minus 0.3 of the head's, so a torso yaw of 20 with a head yaw
        // of 10 gives 5. Torso pitch is multiplied by 0, so Y comes only from the head. Roll adds
        // 7 percent of the head's.
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleX, horizontalAngle*0.4f - headX*0.3f);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleY, verticalAngle*0f-headY*0.4f);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleZ, headTiltAngle*0.4f + headZ*0.07f);
    }

    /// <summary>
    /// Leg angles are taken relative to the de-yawed hip, and only half of each thigh's rotation is
    /// used through a 0.5 slerp, which damps the thigh values.
    /// </summary>
    private void calcLegs() {
        //calculate Upper Leg Z, FROM local body direction, angling from which side they're pointing
        Quaternion hipRot = rotations[MocopiBoneID.root];
        Quaternion removedHipRot = Quaternion.Euler(hipRot.eulerAngles.x,0,hipRot.eulerAngles.z);

        Quaternion UpperLegL = removedHipRot * rotations[MocopiBoneID.l_up_leg];
        Quaternion UpperLegR = removedHipRot * rotations[MocopiBoneID.r_up_leg];

        Quaternion UpperLegHalfwayL = Quaternion.Slerp(removedHipRot, UpperLegL, 0.5f);
        Quaternion UpperLegHalfwayR = Quaternion.Slerp(removedHipRot, UpperLegR, 0.5f);

        Vector3 UpperLegDirL = UpperLegHalfwayL * Vector3.up;
        Vector3 UpperLegDirR = UpperLegHalfwayR * Vector3.up;

        // Sideways swing of the half-rotated thigh's up axis; the right side is negated so both
        // legs use the same sign when spreading outwards.
        float leftUpperLegZ = Mathf.Atan2(UpperLegDirL.x, UpperLegDirL.y) * Mathf.Rad2Deg;
        leftUpperLegZ = normalizeAngle(leftUpperLegZ);
        float rightUpperLegZ = Mathf.Atan2(UpperLegDirR.x, UpperLegDirR.y) * Mathf.Rad2Deg;
        rightUpperLegZ = -normalizeAngle(rightUpperLegZ);

        // Each Z angle is remapped with Map(-45, 45, -1, 1) and multiplied by 30 before being
        // written to the opposite side's parameter.
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegRightAngleZ, leftUpperLegZ.Map(-45, 45, -1,1)*30);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegLeftAngleZ, rightUpperLegZ.Map(-45, 45, -1,1)*30);


        //get foward facing distance, LESS if thigh is pointed to the side.
        float FaceScreenL = getFacingUpPlusMinusOne(UpperLegHalfwayL * Vector3.forward) * 1.5f;
        float FaceScreenR = getFacingUpPlusMinusOne(UpperLegHalfwayR * Vector3.forward) * 1.5f;

        FaceScreenL = FaceScreenL*30;
        FaceScreenR = FaceScreenR*30;

        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegRightAngleY, FaceScreenL);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegLeftAngleY, FaceScreenR);


        //lower leg, to know if they're stepping up or whatever
        float lowerLegZL = normalizeEuler(rotations[MocopiBoneID.l_low_leg].eulerAngles).z;
        float stepUpValueL = lowerLegZL.Map(-90, 90, -1, 1);
        float lowerLegZR = normalizeEuler(rotations[MocopiBoneID.r_low_leg].eulerAngles).z;
        float stepUpValueR = lowerLegZR.Map(-90, 90, -1, 1);


        //lower leg Y, so they don't clip
        float lowerLegYL = FaceScreenL -stepUpValueL*30f;
        float lowerLegYR = FaceScreenR +stepUpValueR*30f;

        //setLowerLegY
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegRightAngleY, lowerLegYL);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegLeftAngleY, lowerLegYR);


        //lower leg Z, depending on how much the thigh faces the screen
        float facingScreenL = getFacingScreenPlusMinusOne(UpperLegHalfwayL * Vector3.right);
        float facingScreenR = -getFacingScreenPlusMinusOne(UpperLegHalfwayR * Vector3.right);

        // Only one direction of bend counts: positive on the left, negative (flipped) on the
        // right, each clamped to 0..1, so a leg bent the other way gets no lean.
        float stepUpValueLClamped = stepUpValueL.ClampBetween(0, 1);
        float stepUpValueRClamped = (-stepUpValueR).ClampBetween(0, 1);



        // Lean is -81 times the facing amount times the clamped bend (2.7 × 30), so it is 0
        // whenever the knee is not bent in the counted direction.
        float leanLowerLegL = -facingScreenL*2.7f*stepUpValueLClamped*30f;
        float leanLowerLegR = -facingScreenR*2.7f*stepUpValueRClamped*30f;

        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegRightAngleZ, leanLowerLegL);
        setParam(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegLeftAngleZ, leanLowerLegR);

    }
}
