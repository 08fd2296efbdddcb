// The trackers part of the start: the webcam tracker receiver (OpenSee stand-in) with the OpenSeeFace, MediaPipe
// and hand consumers and the webcam settings, the MX tracker, the phone's network and USB trackers (each card's
// toggle turning the other's off), mocopi, Tobii with its on/off toggle, the mouse region, the controller widget
// loader with its widget prefab, the microphone with its lipsync providers, the audio capture, and the face-found checker,
// created in the order their scene references need. The face trackers' data goes on to the model animator, the
// face-found checker and the API's face-found answer; the hand gestures check the loaded model's hotkeys.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Program
{
    static partial void StartTrackers()
    {
        if (Object.FindFirstObjectByType<ARCoreToLive2DConverterController>() == null)
        {
            // The scene's Converters object holds each converter the controller selects by its type's name.
            GameObject converters = new GameObject("Converters");
            foreach (System.Type converter in typeof(IARCoreToLive2DConverter).Assembly.GetTypes().Where(t => typeof(IARCoreToLive2DConverter).IsAssignableFrom(t) && t.IsSubclassOf(typeof(Component))))
            {
                converters.AddComponent(converter);
            }
            Create<ARCoreToLive2DConverterController>();
        }
        FaceFoundChecker faceFoundChecker = Create<FaceFoundChecker>();
        Live2DModelAnimator animator = Object.FindFirstObjectByType<Live2DModelAnimator>();
        Executor_FaceFoundRequest apiFaceFound = Object.FindFirstObjectByType<Executor_FaceFoundRequest>();
        void JoinFace(UnityEvent<bool, FaceTrackingData, FaceParameters> faceTrackingEvent)
        {
            faceTrackingEvent.AddListener(animator.UpdateFaceTrackingData);
            faceTrackingEvent.AddListener(faceFoundChecker.UpdateFaceTrackingData);
            faceTrackingEvent.AddListener(apiFaceFound.UpdateFaceTrackingData);
        }
        GameObject trackingConfigObject = new GameObject("GeneralTrackingConfig");
        trackingConfigObject.SetActive(false); // its Awake selects a radio button child: the scene's groups hold one toggle an option
        GeneralTrackingConfig trackingConfig = trackingConfigObject.AddComponent<GeneralTrackingConfig>();
        foreach ((GameObject group, System.Type options) in new[] { (trackingConfig.ParamCalcModeRadioButtonGroup, typeof(ParameterCalculationMode)),
            (trackingConfig.EyeBlinkLinkingRadioButtonGroup, typeof(LinkEyeBlinkSetting)) })
        {
            foreach (string option in System.Enum.GetNames(options))
            {
                new GameObject(option).AddComponent<Lean.Gui.LeanToggle>().transform.SetParent(group.transform);
            }
        }
        trackingConfigObject.SetActive(true);
        Log("started GeneralTrackingConfig");

        OpenSee.OpenSee webcamTracker = Object.FindFirstObjectByType<OpenSee.OpenSee>() ?? Create<OpenSee.OpenSee>(); // one receiver, the one the scene's references share
        OpenSee.OpenSeeLauncher webcamLauncher = Create<OpenSee.OpenSeeLauncher>();

        Create<OSFConverter_Automatic>();
        Create<OSFConverter_Manual>();
        WT_OpenSeeFace openSeeFace = Create<WT_OpenSeeFace>();
        openSeeFace.OpenSeeDataManager = webcamTracker;
        openSeeFace.trackingConfig = trackingConfig;
        JoinFace(openSeeFace.faceTrackingEvent);

        MediapipeFaceController mediapipe = Create<MediapipeFaceController>();
        mediapipe.WebcamTracker = webcamTracker;
        mediapipe.WebcamLauncher = webcamLauncher;
        mediapipe.TrackingConfig = trackingConfig;
        mediapipe.MediapipeFaceConverter = Create<MediapipeToLive2DConverter>();
        JoinFace(mediapipe.FaceTrackingEvent);

        Create<MXTrackerDefaultCalibration>();
        MXTracker mxTracker = Create<MXTracker>();
        MXStarter mxStarter = Create<MXStarter>();
        mxTracker.mxTrackerStarter = mxStarter;
        mxTracker.trackingConfig = trackingConfig;
        mxStarter.tracker = mxTracker;
        JoinFace(mxTracker.faceTrackingEvent);

        WebcamTrackingConfigItem webcamConfig = Create<WebcamTrackingConfigItem>();
        webcamConfig.webcamLauncher = webcamLauncher;
        webcamConfig.mediapipeFaceVisualizer.FaceMeshObject.AddComponent<MeshFilter>(); // the scene's face mesh preview
        JoinToggle(webcamConfig.webcamAutostartOnOffToggle, webcamConfig.AutoStartWebcamToggled);

        IPhoneUSBClient usb = Create<IPhoneUSBClient>();
        usb.USBConnectionConfigCard.AddComponent<RectTransform>(); // the scene's card is a UI object
        JoinToggle(usb.USBToggle, usb.USBSwitchToggled);
        VTubeStudioNetworkServer trackingServer = Object.FindFirstObjectByType<VTubeStudioNetworkServer>();
        trackingServer.USBToggle = usb.USBToggle; // each phone connection card turns the other card's toggle off
        usb.NetworkToggle = trackingServer.StartServerToggle;
        JoinFace(Create<NetworkFaceTracker>().faceTrackingEvent); // reads the live tracking server and USB client

        GameObject gestures = new GameObject("HandGestureDetector");
        gestures.SetActive(false);
        HandGestureDetector gestureDetector = gestures.AddComponent<HandGestureDetector>();
        foreach (System.Type gesture in new[] { typeof(Gesture_Tracked), typeof(Gesture_Untracked), typeof(Gesture_Palm), typeof(Gesture_Pointing),
            typeof(Gesture_Peace), typeof(Gesture_Three), typeof(Gesture_Four), typeof(Gesture_Rock), typeof(Gesture_ThumbsUp), typeof(Gesture_OK),
            typeof(Gesture_Pinky), typeof(Gesture_MiddleFinger), typeof(Gesture_IsForMe), typeof(Gesture_Triangle) })
        {
            GameObject child = new GameObject(gesture.Name);
            child.transform.SetParent(gestures.transform);
            Component implementation = child.AddComponent(gesture);
            typeof(HandGestureImplementation).GetField("gestureID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(implementation, gesture.Name.Substring("Gesture_".Length));
        }
        gestures.SetActive(true);
        Object.FindFirstObjectByType<VTubeStudioModelLoader>().modelLoaded.AddListener(gestureDetector.ModelLoaded);
        gestureDetector.DetectedHotkeyGestureActivationStatesChanged.AddListener(Object.FindFirstObjectByType<ConfigTab_Hotkeys>().GestureActiveStateMayHaveChanged);
        Log("started HandGestureDetector with " + gestures.transform.childCount + " gestures");

        HandMesh PalmMesh(string side) // the scene's palm mesh: front renderer on itself, back renderer on its first child
        {
            GameObject palm = new GameObject("HandMesh" + side);
            palm.AddComponent<MeshFilter>();
            palm.AddComponent<MeshRenderer>();
            GameObject back = new GameObject("HandMeshBack" + side);
            back.transform.SetParent(palm.transform);
            back.AddComponent<MeshFilter>();
            back.AddComponent<MeshRenderer>();
            return palm.AddComponent<HandMesh>();
        }
        HandMesh palmLeft = PalmMesh("Left");
        HandMesh palmRight = PalmMesh("Right");
        HandStateVisualizer stateLeft = new GameObject("LeftHandVisualizer").AddComponent<HandStateVisualizer>();
        HandStateVisualizer stateRight = new GameObject("RightHandVisualizer").AddComponent<HandStateVisualizer>();
        foreach (HandStateVisualizer state in new[] { stateLeft, stateRight })
        {
            state.FingerImages = Enumerable.Range(0, 5).Select(i => new GameObject("Finger" + i).AddComponent<Image>()).ToArray();
        }
        HandVisualizer hands = Create<HandVisualizer>();
        hands.WebcamTracker = webcamTracker;
        hands.WebcamLauncher = webcamLauncher;
        hands.HandMeshLeft = palmLeft;
        hands.HandMeshRight = palmRight;
        hands.LeftHandVisualizer = stateLeft;
        hands.RightHandVisualizer = stateRight;
        hands.RenderCam.targetTexture = new RenderTexture(1280, 720, 24); // the hand camera renders into the webcam view's texture

        VTSMocopiParamController mocopiParams = Create<VTSMocopiParamController>();
        mocopiParams.MOCOPI_SMOOTHING = 0.1f; // the scene's smoothing (its range starts at 0.01; 0 would freeze every value at its first one)
        VTSMocopiReceiver mocopiReceiver = Create<VTSMocopiReceiver>();
        VTSMocopiController mocopi = Create<VTSMocopiController>();
        mocopi.VTSMocopiDataReceiver = mocopiReceiver;
        mocopi.ParamController = mocopiParams;
        mocopiReceiver.MocopiController = mocopi;
        ConfigWindowController.Instance().ConfigOpenedOrClosedEvent.AddListener(opened => mocopi.ConfigOpenedClosed());

        Create<TobiiController>();
        TobiiControllerUI tobiiUI = Create<TobiiControllerUI>();
        JoinToggle(tobiiUI.TobiiOnOffToggle, tobiiUI.Toggled_TobiiEyeTrackerOnOff);
        Create<MouseConfigItem>(); // its Awake gives the live MouseInput the saved region

        // The controller widget prefab (an asset: active itself under an inactive holder), made as the other widget
        // prefabs are, with its controller animator's and its dropdown's parts as their children too, so each opened copy
        // has its own.
        GameObject controllerPrefabs = new GameObject("Controller Widget Prefabs");
        controllerPrefabs.SetActive(false);
        ControllerWidget controllerWidget = HotkeysUiWidgetPrefab<ControllerWidget>(controllerPrefabs.transform, "Controller Widget");
        HotkeysUiPrefabParts(controllerWidget);
        HotkeysUiPrefabParts(controllerWidget.GameControllerAnimator, nameof(ControllerAnimator.MainWidget));
        HotkeysUiPrefabParts(controllerWidget.ControllerSelectionDropdown);
        Create<ControllerWidgetLoader>().ControllerWidgetPrefab = controllerWidget.GetComponent<VTSWidget>();

        Lipsync_uLipSync uLipSyncProvider = Create<Lipsync_uLipSync>();
        uLipSyncProvider.lipSync = Create<uLipSync.uLipSync>();
        uLipSync.Profile defaultProfile = ScriptableObject.CreateInstance<uLipSync.Profile>();
        foreach (LipsyncPhoneme phoneme in System.Enum.GetValues(typeof(LipsyncPhoneme)))
        {
            uLipSync.MfccData phonemeData = new uLipSync.MfccData(phoneme.ToString());
            phonemeData.AddCalibrationData(new float[12]);
            defaultProfile.mfccs.Add(phonemeData);
        }
        uLipSyncProvider.DefaultLipsyncProfileText = new TextAsset(JsonUtility.ToJson(defaultProfile));
        uLipSyncProvider.lipSync.profile = ScriptableObject.CreateInstance<uLipSync.Profile>();
        uLipSyncProvider.lipSync.profile.ImportFromJSON(uLipSyncProvider.DefaultLipsyncProfileText.text);
        foreach (LipsyncPhoneme phoneme in System.Enum.GetValues(typeof(LipsyncPhoneme)))
        {
            PhonemeCalibration calibration = new GameObject("Phoneme " + phoneme).AddComponent<PhonemeCalibration>();
            calibration.RepresentedPhoneme = phoneme;
            uLipSyncProvider.PhonemeCalibrationList.Add(calibration);
        }
        Lipsync_OcculusVR occulusProvider = Create<Lipsync_OcculusVR>();
        occulusProvider.visemeOutlines = new UnityEngine.UI.Image[6]; // the scene's six viseme frames, whose first three give the palette
        occulusProvider.visemeStateTextFields = new TMPro.TextMeshProUGUI[6];
        for (int i = 0; i < 6; i++)
        {
            occulusProvider.visemeOutlines[i] = new GameObject("Viseme " + i).AddComponent<UnityEngine.UI.Image>();
            occulusProvider.visemeStateTextFields[i] = occulusProvider.visemeOutlines[i].gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        }
        MicrophoneConfigItem micConfig = Create<MicrophoneConfigItem>();
        micConfig.micOnOffToggle.OnOn.AddListener(micConfig.Activate); // the scene's microphone on/off toggle
        micConfig.micOnOffToggle.OnOff.AddListener(micConfig.Deactivate);
        VTSMicInput mic = Create<VTSMicInput>();
        mic.MicConfigItem = micConfig;
        mic.audioSource = mic.gameObject.AddComponent<AudioSource>();
        occulusProvider.LipsyncContext = mic.gameObject.AddComponent<OVRLipSyncContext>(); // on the microphone's object, where VTSMicInput resets it
        VTSAudioCapture audioCapture = Create<VTSAudioCapture>();
        audioCapture.gameObject.AddComponent<AudioListener>(); // on the scene's listener: it hears what the program plays
        audioCapture.AudioIsOn = true; // the scene's setting: the audio sender (VBAN) runs

        foreach (OpenSee.OpenSee blank in Object.FindObjectsOfType<OpenSee.OpenSee>())
        {
            if (blank != webcamTracker) // receivers the scene fill gave to blank consumers before the real ones came
            {
                Object.DestroyImmediate(blank.gameObject);
            }
        }
    }
}
