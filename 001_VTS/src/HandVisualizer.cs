// This takes point data from the webcam tracker and draws line objects (LineRenderer) to the unity scene
// It also takes the tracked stable points and makes a mesh of the hands

using System;
using System.Linq;
using UnityEngine;
using TMPro;

/// <summary>
/// Holds 42 point transforms: left hand at 0-20, right hand at 21-41. Every offset of 21 in this
/// class relies on that layout.
/// </summary>
public class HandVisualizer : MonoBehaviour
{
    public const string LOG_TAG = "[MediapipeHands]";

    // opensee stuff
    public OpenSee.OpenSee WebcamTracker;
    public OpenSee.OpenSeeLauncher WebcamLauncher;
    public HandStateVisualizer LeftHandVisualizer;
    public HandStateVisualizer RightHandVisualizer;
    public Camera RenderCam;
    public TextMeshProUGUI FPSText;

    private int cameraTextureWidth;
    private int cameraTextureHeight;

    public Hands hands;

    public float LineWidth = 0.01f;
    public float DotSize = 0.01f;

    // Materials
    public Material DotMaterial;
    public Material LineMaterial;

    // Hand tracking state machines
    public HandTrackingState LeftHandState = HandTrackingState.Searching;
    public HandTrackingState RightHandState = HandTrackingState.Searching;

    private readonly Color lineRendererInvisibleColor = new Color32(255, 255, 255, 0);
    /// <summary>
    /// Also used as the line cap vertex count and as the hold time after tracking drops.
    /// </summary>
    private const int StableFrames = 16; // How many frames we should have stable hand tracking before we Activate

    // Frame counters
    public int FramesConsecutiveLeft = 0;
    public int FramesConsecutiveRight = 0;

    /// <summary>
    /// Multiplies the last step each frame that a hand is untracked. Below 1 the extrapolated
    /// motion fades out.
    /// </summary>
    public float extrapolationMultiplier = 0.2f; // Between 0 and 1

    private GameObject[] gameObjects;
    private Transform[] transforms;
    private LineRenderer[] lineRenderers;

    public HandMesh HandMeshLeft;
    public HandMesh HandMeshRight;

    public Color lineRendererColorLeft;
    public Color lineRendererColorRight;
    private HandTimeInterpolator timeInterpolator;

    private double lastReceivedTimestamp = 0.0;

    public Animator HandDistanceAnimator;

    public SpecialParameters specialParams;
    public HandGestureDetector gestureDetector;

    [SerializeField]
    private HandTrackingData handTrackingData;

    private int fpsCounter;

    bool logDetailed;

    private void Start()
    {
        // MediaPipe doesn't begin on SR for now (where we also assume no hand tracking connection)
        if (PlatformHelper.IsSmartphone)
            return;

        // Detailed logging runs only when the config flag is set and the platform is Windows.
        logDetailed = ConfigManager.GetBool(ConfigManager.C_MEDIAPIPE_LOG, false) && PlatformHelper.IsWindows;

        // Every second the FPS text shows how many new packets came in, then the counter resets.
        InvokeRepeating(nameof(setFPSText), 7.3f, 1f);

        // RenderCam must have a target texture. Its size turns screen points into the -1..1 hand
        // position.
        cameraTextureWidth = RenderCam.targetTexture.width;
        cameraTextureHeight = RenderCam.targetTexture.height;

        handTrackingData = new HandTrackingData();

        timeInterpolator = new HandTimeInterpolator();          // interpolator for points, makes the animations smooth and stable

        // One line per point, so line i belongs to the hand of point i and is drawn from
        // HandConnections.ALL_CONNECTIONS[i mod 21].
        int hand_point_count = 21 * 2;      // 21 points times 2
        int hand_lines_count = hand_point_count;

        gameObjects = new GameObject[hand_point_count];             // create first object
        transforms = new Transform[hand_point_count];               // the objects transform
        lineRenderers = new LineRenderer[hand_lines_count];         // the linerenderer attached to the objects

        for (int i = 0; i < hand_point_count; i++)                  // for every hand object
        {
            gameObjects[i] = new GameObject();                      // create an empty gameobject
            gameObjects[i].name = "Hand Point " + (i + 1);          // rename it
            gameObjects[i].layer = gameObject.layer;                // use the same layer as this object
            gameObjects[i].transform.SetParent(gameObject.transform);               // set its parent to be this object
            transforms[i] = gameObjects[i].transform;               // set its transform
        }

        for (int i = 0; i < hand_lines_count; i++)                  // for every hand object
        {
            lineRenderers[i] = gameObjects[i].AddComponent(typeof(LineRenderer)) as LineRenderer;       // attach a linerenderer to its object and set the type
            lineRenderers[i].useWorldSpace = true;                  // enable worldspace use
            lineRenderers[i].generateLightingData = true;			// enable lighting on the linerenderer (for later)

            lineRenderers[i].material = new Material(LineMaterial);             // set the line material
            lineRenderers[i].receiveShadows = false;                            // turn of shadows
            lineRenderers[i].widthMultiplier = LineWidth;                       // change the initial width size
            lineRenderers[i].positionCount = 2;                                 // start and end position

            // change the color on each line's own material
            lineRenderers[i].material.SetColor("_Color", Colors.Color.WebcamTrackingGoodDotColor);
            lineRenderers[i].startColor = Colors.Color.WebcamTrackingGoodDotColor;
            lineRenderers[i].endColor = Colors.Color.WebcamTrackingGoodDotColor;
            lineRenderers[i].numCapVertices = StableFrames;
        }
    }


    private void Update()
    {
        if (PlatformHelper.IsSmartphone)
            return;

        Hands newHandData = WebcamTracker.GetHandData();

        // True only when exactly one hand was tracked before and exactly the other one is tracked
        // now. That usually means left and right were swapped, so both hands are reset.
        bool handSwitched = !(hands == null || newHandData == null ||
            !(hands.LeftHand.Tracked && !hands.RightHand.Tracked && !newHandData.LeftHand.Tracked && newHandData.RightHand.Tracked ||
              !hands.LeftHand.Tracked && hands.RightHand.Tracked && newHandData.LeftHand.Tracked && !newHandData.RightHand.Tracked));

        bool jumpedLeft = false;
        bool jumpedRight = false;

        // A wrist that moves more than this between two packets is taken as a mislabel or glitch,
        // and that hand is marked untracked.
        float distanceThreshold = 0.4f;

        if (handSwitched)
        {
            jumpedLeft = true;
            jumpedRight = true;
        }
        else if (newHandData != null && hands != null)
        {
            float distLeftWrist = Vector3.Magnitude(newHandData.LeftHand.Points[(int)HandPoints.WRIST] - hands.LeftHand.Points[(int)HandPoints.WRIST]);
            float distRightWrist = Vector3.Magnitude(newHandData.RightHand.Points[(int)HandPoints.WRIST] - hands.RightHand.Points[(int)HandPoints.WRIST]);
            if(logDetailed)
                Debug.Log($"{LOG_TAG} LeftHandWristDist={distLeftWrist} RightHandWristDist={distRightWrist}");

            jumpedLeft = distLeftWrist > distanceThreshold;
            jumpedRight = distRightWrist > distanceThreshold;
        }
        if (jumpedLeft)
        {
            handTrackingData.LeftTracked = false;
            // When newHandData is null, handSwitched is false and neither hand can jump, so this
            // line is never reached with a null packet.
            newHandData.LeftHand.Tracked = false;
        }
        if (jumpedRight)
        {
            handTrackingData.RightTracked = false;
            newHandData.RightHand.Tracked = false;
        }
        if (logDetailed)
        {
            Debug.Log($"{LOG_TAG} Basic hand info: IsNull={newHandData == null} HandSwitched={handSwitched} LeftJumped={jumpedLeft} RightJumped={jumpedRight} " +
                $"LeftTracked={handTrackingData.LeftTracked} RightTracked={handTrackingData.RightTracked}");
        }

        if (newHandData != null)
        {
            // Runs every frame, even with no new packet, so the points keep moving smoothly
            // between camera updates.
            timeInterpolator.Interpolate();        // if no new data arrives, interpolate the points to make it smooth

            // lets check if this is a new packet we should process
            if (logDetailed)
            {
                Debug.Log($"{LOG_TAG} Timestamp from hand data is {newHandData.Timestamp}. Previous timestamp: {lastReceivedTimestamp}. " +
                    $"Accept as new data: {newHandData.Timestamp > lastReceivedTimestamp}");
            }

            // The same packet can be returned on several frames. Only a newer timestamp updates
            // the interpolator and the FPS count.
            if (newHandData.Timestamp > lastReceivedTimestamp)
            {
                fpsCounter++;
                lastReceivedTimestamp = newHandData.Timestamp;              // update the incoming else discard it as it is redundant
                timeInterpolator.UpdateTime(newHandData, extrapolationMultiplier, extrapolationMultiplier);               // update the timestamps for the interpolation
            }

            // The previous packet is kept here for the next frame's swap and jump checks.
            hands = newHandData;

            determineHandTrackingStates();

            if (logDetailed)
            {
                Debug.Log($"{LOG_TAG} Left hand consecutive frames: {FramesConsecutiveLeft}. Final Result: {LeftHandState}");
                Debug.Log($"{LOG_TAG} Right hand consecutive frames: {FramesConsecutiveRight}. Final Result: {RightHandState}");
            }

            if (LeftHandState == HandTrackingState.Active)
            {
                // Points are drawn from the interpolator, not from the raw packet.
                hands.LeftHand.Points = timeInterpolator.LeftHandPoints;          // when the state is being tracked, set the interpolated points
                ProcessHand(HandData.HandSide.Left);
            }
            else
            {
                ClearHand(HandData.HandSide.Left);
            }

            if (RightHandState == HandTrackingState.Active)
            {
                hands.RightHand.Points = timeInterpolator.RightHandPoints;        // when the state is being tracked, set the interpolated points
                ProcessHand(HandData.HandSide.Right);
            }
            else
            {
                ClearHand(HandData.HandSide.Right);
            }

            bool bothHandsTracked = !LeftHandVisualizer.ShowingTrackingLost() && !RightHandVisualizer.ShowingTrackingLost();

            // Uses transform positions from the last frame each hand was processed, so a cleared
            // hand still adds its stale position.
            float handDistance =
                (GetRawFingerDistanceLeftRight(Finger.INDEX) +
                GetRawFingerDistanceLeftRight(Finger.MIDDLE) +
                GetRawFingerDistanceLeftRight(Finger.RING) +
                GetRawFingerDistanceLeftRight(Finger.PINKY)) / 4.0f;

            // Example: a raw mean of 53.5 becomes 50, then maps to 0.5 and is stored as 5.
            handDistance = handDistance - (3.5f); // move the center a bit to compensate for noise
            handDistance = MathExtensions.MapAndClamp(handDistance, 0.0f, 100.0f, 0.0f, 1.0f);

            handTrackingData.HandDistance = handDistance * 10;

            if (bothHandsTracked)
            {
                HandDistanceAnimator.SetBool("active", true);
                HandDistanceAnimator.SetFloat("distance", handDistance);
            }
            else
            {
                HandDistanceAnimator.SetBool("active", false);
            }
        }

        if (logDetailed)
        {
            Debug.Log($"{LOG_TAG} Final result. Left hand tracked: {!LeftHandVisualizer.ShowingTrackingLost()}, " +
                $"Right hand tracked: {!RightHandVisualizer.ShowingTrackingLost()}");
        }

        detectGestures();

        setSpecialParams();
    }

    private void detectGestures()
    {
        gestureDetector.Detect(handTrackingData);
    }

    private void setSpecialParams()
    {
        bool handsFound = LeftHandState == HandTrackingState.Active && RightHandState == HandTrackingState.Active;

        // handsFound already requires both hands to be Active, so the OR with it changes nothing
        // here.
        specialParams.TryAddValue((FaceTrackingParamInfo.FaceTrackingParam)FaceTrackingParamInfo.FaceTrackingParam.HandLeftFound, (LeftHandState == HandTrackingState.Active || handsFound) ? (float)1 : (float)0);
        specialParams.TryAddValue((FaceTrackingParamInfo.FaceTrackingParam)FaceTrackingParamInfo.FaceTrackingParam.HandRightFound, (RightHandState == HandTrackingState.Active || handsFound) ? (float)1 : (float)0);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.BothHandsFound, handsFound ? (float)1 : (float)0);

        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandDistance, handTrackingData.HandDistance);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftPositionX, handTrackingData.LeftPosition.x);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftPositionY, handTrackingData.LeftPosition.y);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftPositionZ, handTrackingData.LeftPosition.z);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightPositionX, handTrackingData.RightPosition.x);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightPositionY, handTrackingData.RightPosition.y);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightPositionZ, handTrackingData.RightPosition.z);

        // The AngleX parameters take the y Euler component. The x component is never sent.
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftAngleX, handTrackingData.LeftAngle.y);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftAngleZ, handTrackingData.LeftAngle.z);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightAngleX, handTrackingData.RightAngle.y);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightAngleZ, handTrackingData.RightAngle.z);

        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftOpen, handTrackingData.LeftOpen);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightOpen, handTrackingData.RightOpen);

        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_1_Thumb, handTrackingData.Left_Finger_1_Thumb);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_2_Index, handTrackingData.Left_Finger_2_Index);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_3_Middle, handTrackingData.Left_Finger_3_Middle);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_4_Ring, handTrackingData.Left_Finger_4_Ring);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_5_Pinky, handTrackingData.Left_Finger_5_Pinky);

        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_1_Thumb, handTrackingData.Right_Finger_1_Thumb);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_2_Index, handTrackingData.Right_Finger_2_Index);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_3_Middle, handTrackingData.Right_Finger_3_Middle);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_4_Ring, handTrackingData.Right_Finger_4_Ring);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_5_Pinky, handTrackingData.Right_Finger_5_Pinky);
    }

    /// <summary>
    /// Searching needs 16 tracked frames in a row to become Active. Active resets to 16 on every
    /// tracked frame and counts down otherwise, so a hand stays Active for about 15 untracked
    /// frames.
    /// </summary>
    private void determineHandTrackingStates()
    {
        // Determine final hand states

        if (LeftHandState == HandTrackingState.Searching)   // while en searching state
        {
            FramesConsecutiveLeft = hands.LeftHand.Tracked ? FramesConsecutiveLeft + 1 : 0;         // increase the frames while the hand is beeing tracked, else reset it
            LeftHandState = FramesConsecutiveLeft >= StableFrames ? HandTrackingState.Active : HandTrackingState.Searching; // if frames have reached 16, set it to active, else continue searching
        }
        else
        {
            FramesConsecutiveLeft = hands.LeftHand.Tracked ? StableFrames : FramesConsecutiveLeft - 1; // while active, constantly up the stable frame count
            LeftHandState = FramesConsecutiveLeft > 0 ? HandTrackingState.Active : HandTrackingState.Searching; // if the camera lost tracking of the hand, wait for a bit and activly search for a hand again
        }

        // right hand does the same as above ^
        if (RightHandState == HandTrackingState.Searching)
        {
            FramesConsecutiveRight = hands.RightHand.Tracked ? FramesConsecutiveRight + 1 : 0;
            RightHandState = FramesConsecutiveRight >= StableFrames ? HandTrackingState.Active : HandTrackingState.Searching;
        }
        else
        {
            FramesConsecutiveRight = hands.RightHand.Tracked ? StableFrames : FramesConsecutiveRight - 1;
            RightHandState = FramesConsecutiveRight > 0 ? HandTrackingState.Active : HandTrackingState.Searching;
        }
    }

    private void ProcessHand(HandData.HandSide handToDraw)
    {
        if (handToDraw == HandData.HandSide.Unknown)
        {
            Debug.LogError("Cannot draw hand with state \"Unknown\".");
            return;
        }

        bool leftHand = handToDraw == HandData.HandSide.Left;
        bool tracked = leftHand ? hands.LeftHand.Tracked : hands.RightHand.Tracked;

        // The same offset indexes this hand's transforms and line renderers.
        int offset = leftHand ? 0 : 21;
        Vector3[] pointsScaled = leftHand ? timeInterpolator.LeftHandPoints : timeInterpolator.RightHandPoints;

        Vector3 handPosition = new Vector3(0, 0, 0);
        Vector3 indexBasePosition = new Vector3(0, 0, 0);

        for (int i = offset; i < offset + 21; i++)
        {
            int offsettedIndex = i - offset;
            HandPoints index = (HandPoints)offsettedIndex;

            Vector3 pointScaled = pointsScaled[offsettedIndex];
            // X and y are flipped to mirror camera space into the scene.
            pointScaled.x *= -1f;
            pointScaled.y *= -1f;
            pointScaled.z *= 1f;

            transforms[i].localPosition = pointScaled;      // set the position
            handPosition += transforms[i].position;         // for calculating the middle

            // The mean of the wrist, index base and pinky base roughly gives the palm center used
            // for the screen position.
            if (index == HandPoints.WRIST || index == HandPoints.INDEX_FINGER_MCP || index == HandPoints.PINKY_MCP)
            {
                indexBasePosition += transforms[i].position;
            }
        }

        handPosition /= 21;
        indexBasePosition /= 3;

        // get the distance of the middle
        float distance = Vector3.Distance(RenderCam.transform.position, handPosition);
        // Farther hands get a bigger exponent. With a thickness base below 1, that gives thinner
        // lines, from 0.7 at distance 70 to 3.1 at distance 100.
        float tmp2 = MathExtensions.MapAndClamp(distance, 70.0f, 100.0f, 0.7f, 3.1f);        // map the distance on a new interpolating value for the power of two (line thickness)

        for (int i = offset; i < offset + 21; i++)
        {
            System.ValueTuple<int, int> connection = HandConnections.ALL_CONNECTIONS[i - offset];  // get the current line connection from cache

            // get the positions
            Vector3 point1 = transforms[connection.Item1 + offset].position;
            Vector3 point2 = transforms[connection.Item2 + offset].position;

            // set the power of two value (line thickness) to the lines
            lineRenderers[i].startWidth = Mathf.Pow(HandConnections.GetThickness(connection.Item1), tmp2);
            lineRenderers[i].endWidth = Mathf.Pow(HandConnections.GetThickness(connection.Item2), tmp2);

            // set the start and end position of the lines
            lineRenderers[i].SetPosition(0, point1);
            lineRenderers[i].SetPosition(1, point2);

            lineRenderers[i].enabled = true;                        // enable the line after render
        }

        HandMesh hand = leftHand ? HandMeshLeft : HandMeshRight;
        int handPointOffset = leftHand ? 0 : 21;
        hand.enabled = true;

        hand.SetPalmVertices(
                transforms[handPointOffset + (int)HandPoints.WRIST].localPosition,
                transforms[handPointOffset + (int)HandPoints.INDEX_FINGER_MCP].localPosition,
                transforms[handPointOffset + (int)HandPoints.MIDDLE_FINGER_MCP].localPosition,
                transforms[handPointOffset + (int)HandPoints.RING_FINGER_MCP].localPosition,
                transforms[handPointOffset + (int)HandPoints.PINKY_MCP].localPosition, leftHand);

        float thumbAngle = getFingerAngle(HandPoints.THUMB_CMC, handToDraw);
        float indexAngle = getFingerAngle(HandPoints.INDEX_FINGER_MCP, handToDraw);
        float middleAngle = getFingerAngle(HandPoints.MIDDLE_FINGER_MCP, handToDraw);
        float ringAngle = getFingerAngle(HandPoints.RING_FINGER_MCP, handToDraw);
        float pinkyAngle = getFingerAngle(HandPoints.PINKY_MCP, handToDraw);

        // The open amount is the mean curl of the four fingers. Thumb curl is kept separate.
        float openAmount = (indexAngle + middleAngle + ringAngle + pinkyAngle) / 4.0f;

        // hand position

        Vector3 screenPoint = RenderCam.WorldToScreenPoint(indexBasePosition);

        Vector3 inputPosition = new Vector3();
        // The left hand's x is negated so both hands read positive toward the same side.
        inputPosition.x = ((screenPoint.x / cameraTextureWidth) - 0.5f) * 2f * (leftHand ? -1 : 1);
        inputPosition.y = ((screenPoint.y / cameraTextureHeight) - 0.5f) * 2f;

        // Indices 0, 5, 9 and 17 are the wrist, index, middle and pinky bases in the HandPoints
        // order.
        Vector3 palm1 = transforms[0 + offset].position;
        Vector3 palm2 = transforms[5 + offset].position;
        Vector3 palm3 = transforms[9 + offset].position;
        Vector3 palm4 = transforms[17 + offset].position;

        // The cross product of two palm edges gives the palm normal. Its length tracks the palm
        // area on screen and serves as a depth cue.
        Vector3 palm_line = Vector3.Cross(palm1 - palm2, palm1 - palm4);
        inputPosition.z += palm_line.magnitude * 0.5f;
        inputPosition.z = MathExtensions.Map(inputPosition.z, 10.0f, 360.0f, 0.0f, 1.0f);
        // Square root only when positive, which lifts small values while negatives stay linear.
        inputPosition.z = inputPosition.z > 0.0f ? Mathf.Sqrt(inputPosition.z) : inputPosition.z;

        inputPosition.x *= 10;
        inputPosition.y *= 10;
        inputPosition.z *= 10;

        // Above 8 the gain is softened. Example: 10 becomes 9.4, then the 3 offset gives 6.4,
        // times 0.95 and 2 gives 12.16.
        if (inputPosition.z > 8)
        {
            inputPosition.z = 8.0f + (inputPosition.z - 8.0f) * 0.7f;
        }

        inputPosition.z -= 3.0f;

        // Values below the center get a steeper slope than values above it.
        if (inputPosition.z < 0.0f)
        {
            inputPosition.z *= 2.2f;
        }
        else
        {
            inputPosition.z *= 0.95f;
        }

        inputPosition.z *= 2;

        inputPosition.z = Mathf.Clamp(inputPosition.z, -15, 15);

        // hand angle

        Vector3 forward_vector = (palm1 - palm3).normalized;

        Quaternion online_quaternion = Quaternion.LookRotation(palm_line.normalized, forward_vector);

        Vector3 euler_angles = MathExtensions.QuaternionToEuler(online_quaternion);

        // Mirrors the left hand's yaw so both hands report matching signs.
        euler_angles.y = leftHand ? (180 - euler_angles.y) : euler_angles.y;
        euler_angles.z = 180 - euler_angles.z;

        euler_angles = MathExtensions.Make360AngleBetweenPlusMinus180(euler_angles);

        euler_angles.y = -euler_angles.y;

        // final output

        if (leftHand)
        {
            handTrackingData.LeftTracked = tracked;
            handTrackingData.LeftOpen = openAmount;
            handTrackingData.LeftPosition = inputPosition;
            handTrackingData.LeftAngle = euler_angles;

            handTrackingData.Left_Finger_1_Thumb = thumbAngle;
            handTrackingData.Left_Finger_2_Index = indexAngle;
            handTrackingData.Left_Finger_3_Middle = middleAngle;
            handTrackingData.Left_Finger_4_Ring = ringAngle;
            handTrackingData.Left_Finger_5_Pinky = pinkyAngle;

            LeftHandVisualizer.SetValues(tracked, thumbAngle, indexAngle, middleAngle, ringAngle, pinkyAngle, openAmount);
        }
        else
        {
            handTrackingData.RightTracked = tracked;
            handTrackingData.RightOpen = openAmount;
            handTrackingData.RightPosition = inputPosition;
            handTrackingData.RightAngle = euler_angles;

            handTrackingData.Right_Finger_1_Thumb = thumbAngle;
            handTrackingData.Right_Finger_2_Index = indexAngle;
            handTrackingData.Right_Finger_3_Middle = middleAngle;
            handTrackingData.Right_Finger_4_Ring = ringAngle;
            handTrackingData.Right_Finger_5_Pinky = pinkyAngle;

            RightHandVisualizer.SetValues(tracked, thumbAngle, indexAngle, middleAngle, ringAngle, pinkyAngle, openAmount);
        }

        handTrackingData.BothTracked = handTrackingData.LeftTracked && handTrackingData.RightTracked;
    }

    private float getFingerAngle(HandPoints basePoint, HandData.HandSide side)
    {
        int offset = side == HandData.HandSide.Left ? 0 : 21;
        int index = offset + (int)basePoint;

        // Angles are measured from the wrist toward the finger's base. The three joints after
        // basePoint must be the same finger's next landmarks.
        Vector3 basePosition = transforms[offset].position;
        Vector3 position1 = transforms[index].position;
        Vector3 position2 = transforms[index + 1].position;
        Vector3 position3 = transforms[index + 2].position;
        Vector3 position4 = transforms[index + 3].position;

        // the equation for a 'closed' hand showed another angle overall than a 'open' hand, especially towards the top middle left
        // this was forcing an angle out of the range 0-1, so we simply map the equation beforehand (equation is unchanged from our perspective except displaying value lower, mapped, and higher)

        float rawFingerAngle =
            Vector3.Angle(position1 - basePosition, position1 - position2) +
            Vector3.Angle(position2 - position1, position2 - position3) +
            Vector3.Angle(position3 - position2, position3 - position4);

        float exaggeration = 1.03f;

        if (basePoint == HandPoints.THUMB_CMC)
        {
            // The thumb gets its own narrower band of 400-500 degrees. The 1.03 boost lets the
            // clamp reach 0 or 1 more easily.
            return Mathf.Clamp01(MathExtensions.Map(rawFingerAngle, 400, 500, 0, 1) * exaggeration);
        }

        return Mathf.Clamp01(MathExtensions.Map(rawFingerAngle, 350, 530, 0, 1) * exaggeration);
    }

    public float GetFingerLandmarkDistanceOnOneHand(HandPoints point1, HandPoints point2, HandData.HandSide side)
    {
        int offset = (side == HandData.HandSide.Left ? 0 : 21);
        return MathExtensions.MapAndClamp(Vector3.Distance(transforms[offset + (int)point1].position, transforms[offset + (int)point2].position), 2.5f, 13f, 0f, 1f);
    }

    public float GetRawFingerDistanceLeftRight(Finger finger)    // get the distance between left and right hand from specific finger
    {
        // (finger+1)*4 gives the tip landmark of each finger, assuming the Finger enum starts with
        // the thumb at 0.
        int index = ((int)finger + 1) * 4;
        int rightOffset = index + 21;

        return Vector3.Distance(transforms[index].position, transforms[rightOffset].position); // return the raw distance between the left and right finger tips
    }

    private void ClearHand(HandData.HandSide handToClear)
    {
        if (handToClear == HandData.HandSide.Unknown)
        {
            return;
        }

        bool leftHand = handToClear == HandData.HandSide.Left;

        int offset = leftHand ? 0 : 21;
        for (int i = offset; i < (offset + 21); i++)
        {
            lineRenderers[i].enabled = false;
        }

        HandMesh hand = leftHand ? HandMeshLeft : HandMeshRight;

        hand.enabled = false;
    }

    /// <summary>
    /// Fades the lines and mesh with stable-frame progress, where 16 of 16 frames gives fully
    /// opaque.
    /// </summary>
    private void setHandVisibility()
    {
        // Determine visibilities of joints and lines based on state
        float leftHandVisibilityProgress = FramesConsecutiveLeft / (float)StableFrames;
        float rightHandVisibilityProgress = FramesConsecutiveRight / (float)StableFrames;


        HandMeshLeft.SetVisibility(leftHandVisibilityProgress);
        HandMeshRight.SetVisibility(rightHandVisibilityProgress);

        lineRendererColorLeft = Color.Lerp(lineRendererInvisibleColor, Colors.Color.WebcamTrackingGoodDotColor, leftHandVisibilityProgress);
        lineRendererColorRight = Color.Lerp(lineRendererInvisibleColor, Colors.Color.WebcamTrackingGoodDotColor, rightHandVisibilityProgress);
        

        // Apply visibility values to lines
        for (int i = 0; i < (21 * 2); i++)
        {
            bool leftHand = i < 21;

            // Update lines
            lineRenderers[i].material.SetColor("_Color", leftHand ? lineRendererColorLeft : lineRendererColorRight);
        }
    }

    public HandTrackingData GetTrackingData()
    {
        return handTrackingData;
    }

    private void setFPSText()
    {
        // Runs about once a second through InvokeRepeating, so the count shown is new packets per
        // second.
        FPSText.text = fpsCounter.ToString();
        fpsCounter = 0;
    }
}
