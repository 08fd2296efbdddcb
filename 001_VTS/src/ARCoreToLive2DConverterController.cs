/*
 * Chooses which tracking-to-Live2D converter component is active and answers which face-tracking
 * parameters are offered and which names count as defaults. Awake locates the "Converters"
 * GameObject, uses reflection to list every type implementing IARCoreToLive2DConverter, then picks
 * a converter by platform: a fixed type name on Android or iPhone, the serialized index elsewhere.
 * Selection by index turns the index into a type-name string, and selection by name fetches that
 * component from the Converters object. Both end in the Converter setter, which terminates the old
 * converter, initializes the new one and raises ConverterChangedEvent. Parameter lists are fixed
 * on desktop and come from the active converter elsewhere, and the default-name list is built once
 * and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using static FaceTrackingParamInfo;

public class ARCoreToLive2DConverterController : MonoBehaviour
{
    private const string LOG_TAG = "[ConverterController]";

    /// <summary>
    /// Set in Awake by name lookup; SetConverterByName reads components from it, so Awake must run
    /// before any converter is selected, and an inactive or missing "Converters" object leaves this
    /// null.
    /// </summary>
    private GameObject convertersGameObject;

    /// <summary>
    /// Index into ConverterTypes and ConverterTypeStrings, which share one order. Awake only uses
    /// it on platforms that are neither Android nor iPhone; on those two it is left untouched even
    /// though a converter is chosen by name.
    /// </summary>
    public int currentlySelectedConverterID = 0;

    private IARCoreToLive2DConverter _converter;

    /// <summary>
    /// Lazy cache filled on the first call to GetAllDefaultParameterNames and returned as the same
    /// instance afterwards.
    /// </summary>
    private List<string> allDefaultParameterNameList;
    /// <summary>
    /// Filled by InitConverterTypes in the order the assembly enumerates its defined types, so the
    /// meaning of each numeric converter ID depends on that order.
    /// </summary>
    public TypeInfo[] ConverterTypes { get; private set; }

    /// <summary>
    /// Parallel to ConverterTypes: entry i is ConverterTypes[i].ToString(), the string later handed
    /// to GetComponent when selecting by ID.
    /// </summary>
    public string[] ConverterTypeStrings { get; private set; }

    public IARCoreToLive2DConverter Converter {
        get => _converter;
        set {
            // Clearing goes through Terminate but raises no ConverterChangedEvent, so listeners
            // are only told about non-null converters. Assigning null while nothing is set does
            // nothing.
            if(value == null && _converter != null)
            {
                // Only uninit and set to null if _converter is NOT null as well
                _converter.Terminate();
                _converter = null;
            }

            // Make sure new converter is different from old one
            if (value != null && (_converter == null || _converter.GetType().Name != value.GetType().Name))
            {
                // Reached only when the incoming converter's short type name differs from the
                // current one. Assigning another instance of the same type, or the same instance
                // again, skips Terminate, Init and the event entirely.
                if (_converter != null)
                {
                    Debug.Log(LOG_TAG + " Terminating converter: " + _converter.GetType());
                    // The old converter is terminated before the new one is initialized, so the
                    // two are never running together.
                    _converter.Terminate();
                }

                // The field is replaced before Init so that anything reading Converter during or
                // after Init sees the new instance.
                _converter = value;
                Debug.Log(LOG_TAG + " Initializing converter: " + _converter.GetType());
                _converter.Init();

                // Raised after Init, so listeners receive an already initialized converter
                // together with its short type name, not the full name used in
                // ConverterTypeStrings.
                ConverterChangedEvent.Invoke(_converter.GetType().Name, _converter);
            }
        }
    }

    private IARCoreToLive2DConverter converterBeforePause;
    [Serializable]
    public class ARCoreToLive2DConverterChangedEvent : UnityEvent<string, IARCoreToLive2DConverter> { }
    /// <summary>
    /// Listeners receive the short type name and the converter instance each time the setter
    /// installs a converter of a different type.
    /// </summary>
    public ARCoreToLive2DConverterChangedEvent ConverterChangedEvent;

    public void Awake()
    {
        // Unity's GameObject.Find returns null when no active object has this name, and later
        // selection calls would then fail on GetComponent.
        convertersGameObject = GameObject.Find("Converters");

        // Must come before SetConverterByID, which reads ConverterTypeStrings for its range check
        // and lookup.
        InitConverterTypes();

        // Mobile platforms get a hard-coded converter by type name; the ID path is used only in
        // the final else branch.
        if (PlatformHelper.IsAndroid) {
            SetConverterByName("Mocap4FaceToLive2DConverter");
        }
        else if (PlatformHelper.IsIphone) {
            SetConverterByName("ARKitToLive2DConverter");
        }
        else {
            SetConverterByID(currentlySelectedConverterID);
        }
    }

    /// <summary>
    /// Inits converter types.
    /// </summary>
    public void InitConverterTypes()
    {
        // Only the assembly that defines the interface is searched, so implementations in other
        // assemblies are not discovered.
        var assembly = typeof(IARCoreToLive2DConverter).GetTypeInfo().Assembly;
        // Keeps each defined type whose implemented interfaces include IARCoreToLive2DConverter.
        // The interface itself is excluded because it does not list itself among its implemented
        // interfaces.
        ConverterTypes = assembly.DefinedTypes.Where(type =>
         type.ImplementedInterfaces.Any(inter => inter == typeof(IARCoreToLive2DConverter))).ToArray();

        // TypeInfo.ToString yields the type's full name, including any namespace, and this exact
        // string is what SetConverterByName later passes to GetComponent.
        ConverterTypeStrings = ConverterTypes.Select(test => test.ToString()).ToArray();

    }

    /// <summary>
    /// Sets the converter by name of type.
    /// </summary>
    /// <param name="numberInConverterList">Number in converter list.</param>
    public bool SetConverterByID(int numberInConverterList)
    {
        // Valid IDs run from 0 to Length - 1. With three converter types, 3 and -1 are both
        // rejected with an error and false.
        if (numberInConverterList >= ConverterTypeStrings.Length || numberInConverterList < 0)
        {
            Debug.LogError(LOG_TAG + " Requested converter with ID " + numberInConverterList + " does not exist.");
            return false;
        }

        string converterName = ConverterTypeStrings[numberInConverterList];
        return SetConverterByName(converterName);
    }

    public bool SetConverterByName(string converterName)
    {
        if (String.IsNullOrEmpty(converterName))
        {
            Debug.LogError(LOG_TAG + " Requested converter with empty name");
            return false;
        }

        // GetComponent(string) gives null when the Converters object has no component of that
        // name, and the "as" cast gives null when the component does not implement the interface;
        // both cases fall through to the error branch.
        var converter = convertersGameObject.GetComponent(converterName) as IARCoreToLive2DConverter;
        if (converter != null)
        {
            // Goes through the setter, so re-selecting the converter that is already active
            // returns true without re-initializing it.
            Converter = converter;
            return true;
        }
        else
        {
            Debug.LogError(LOG_TAG + " Requested converter with name \"" + converterName + "\" does not exist.");
            return false;
        }
    }

    /// <summary>
    /// Switches converter in Converters gameobject by incrementing/decrementing the asset
    /// array access variable and checking against the type's array length
    /// </summary>
    /// <param name="increase">If set to <c>true</c> increase or decrease.</param>
    public void IncreaseOrDecreaseConverterID(bool increase = true)
    {
        // ConverterTypes and ConverterTypeStrings have equal length, so wrapping by this length
        // keeps the ID valid for SetConverterByID.
        int ConverterTypesLength = ConverterTypes.Length;
        if (ConverterTypesLength <= 1)
        {
            //there is only 1 converter, so there's nothing to do.
            return;
        }

        if (increase)
        {
            // Wraps forward with modulo. With 3 types, ID 2 becomes (2 + 1) % 3 = 0.
            currentlySelectedConverterID = (currentlySelectedConverterID + 1) % ConverterTypesLength;
        }
        else
        {
            currentlySelectedConverterID--;

            // Only the exact value -1 is wrapped, so this step assumes the ID started inside
            // 0..Length - 1. With 3 types, ID 0 becomes -1 and then 2.
            if (currentlySelectedConverterID == -1)
            {
                currentlySelectedConverterID = ConverterTypesLength - 1;
            }
        }

        // The boolean result is ignored, so the stored ID changes even if the matching component
        // is not found.
        SetConverterByID(currentlySelectedConverterID);
    }

    /// <summary>
    /// Assigning null runs the setter's clearing branch, which calls Terminate on the active
    /// converter before the application exits.
    /// </summary>
    void OnApplicationQuit()
    {
        // Force converter reset so it can clean after itself
        Converter = null;
    }

    #region Communication with Live2D

    /// <summary>
    /// Gets the offered parameters in current converter. Useful for easy VMC data transfer.
    /// </summary>
    /// <returns>The offered parameters in current converter.</returns>
    public List<FaceTrackingParamInfo.FaceTrackingParam> GetOfferedParametersInCurrentConverter()
    {
        if (PlatformHelper.IsDesktop)
        { //ON DESKTOP, OFFER THE FULL PARAMETER LIST
            // A fresh list is built on every call, so callers can change it without affecting
            // later results. On desktop the active converter plays no part in the answer.
            List<FaceTrackingParam> list = new List<FaceTrackingParam>();

            //REQUIRED IF USING VMC
            list.Add(FaceTrackingParam.FacePositionX);
            list.Add(FaceTrackingParam.FacePositionY);
            list.Add(FaceTrackingParam.FacePositionZ);
            list.Add(FaceTrackingParam.FaceAngleX);
            list.Add(FaceTrackingParam.FaceAngleY);
            list.Add(FaceTrackingParam.FaceAngleZ);
            list.Add(FaceTrackingParam.MouthSmile);
            list.Add(FaceTrackingParam.MouthOpen);
            list.Add(FaceTrackingParam.Brows);
            list.Add(FaceTrackingParam.TongueOut);

            //FROM MOCAP4FACE EYE SUPPORT
            list.Add(FaceTrackingParam.EyeOpenLeft);
            list.Add(FaceTrackingParam.EyeOpenRight);
            list.Add(FaceTrackingParam.EyeLeftX);
            list.Add(FaceTrackingParam.EyeLeftY);
            list.Add(FaceTrackingParam.EyeRightX);
            list.Add(FaceTrackingParam.EyeRightY);

            //MEDIAPIPE SPECIFIC PARAMS TEST
            list.Add(FaceTrackingParam.CheekPuff);
            list.Add(FaceTrackingParam.FaceAngry);
            list.Add(FaceTrackingParam.BrowLeftY);
            list.Add(FaceTrackingParam.BrowRightY);

            //Computer mouse cursor!Freedomware ftw
            list.Add(FaceTrackingParam.MousePositionX);
            list.Add(FaceTrackingParam.MousePositionY);

            //Voice detection VOICE FREQUENCY LISTENER!
            list.Add(FaceTrackingParam.VoiceVolume);
            list.Add(FaceTrackingParam.VoiceFrequency);
            list.Add(FaceTrackingParam.VoiceVolumePlusMouthOpen);
            list.Add(FaceTrackingParam.VoiceFrequencyPlusMouthSmile);
            list.Add(FaceTrackingParam.VoiceA);
            list.Add(FaceTrackingParam.VoiceI);
            list.Add(FaceTrackingParam.VoiceU);
            list.Add(FaceTrackingParam.VoiceE);
            list.Add(FaceTrackingParam.VoiceO);
            list.Add(FaceTrackingParam.VoiceSilence);

            list.Add(FaceTrackingParam.MouthX);

            //Hand Detection
            list.Add(FaceTrackingParam.HandLeftFound);
            list.Add(FaceTrackingParam.HandRightFound);
            list.Add(FaceTrackingParam.BothHandsFound);
            list.Add(FaceTrackingParam.HandDistance);
            list.Add(FaceTrackingParam.HandLeftPositionX);
            list.Add(FaceTrackingParam.HandLeftPositionY);
            list.Add(FaceTrackingParam.HandLeftPositionZ);
            list.Add(FaceTrackingParam.HandRightPositionX);
            list.Add(FaceTrackingParam.HandRightPositionY);
            list.Add(FaceTrackingParam.HandRightPositionZ);
            list.Add(FaceTrackingParam.HandLeftAngleX);
            list.Add(FaceTrackingParam.HandLeftAngleZ);
            list.Add(FaceTrackingParam.HandRightAngleX);
            list.Add(FaceTrackingParam.HandRightAngleZ);
            list.Add(FaceTrackingParam.HandLeftOpen);
            list.Add(FaceTrackingParam.HandRightOpen);
            list.Add(FaceTrackingParam.HandLeftFinger_1_Thumb);
            list.Add(FaceTrackingParam.HandLeftFinger_2_Index);
            list.Add(FaceTrackingParam.HandLeftFinger_3_Middle);
            list.Add(FaceTrackingParam.HandLeftFinger_4_Ring);
            list.Add(FaceTrackingParam.HandLeftFinger_5_Pinky);
            list.Add(FaceTrackingParam.HandRightFinger_1_Thumb);
            list.Add(FaceTrackingParam.HandRightFinger_2_Index);
            list.Add(FaceTrackingParam.HandRightFinger_3_Middle);
            list.Add(FaceTrackingParam.HandRightFinger_4_Ring);
            list.Add(FaceTrackingParam.HandRightFinger_5_Pinky);
            //mocopi stuff!
            list.Add(FaceTrackingParam.MocopiConnected);
            list.Add(FaceTrackingParam.MocopiHipAngleZ);
            list.Add(FaceTrackingParam.MocopiAngleX);
            list.Add(FaceTrackingParam.MocopiAngleY);
            list.Add(FaceTrackingParam.MocopiAngleZ);
            list.Add(FaceTrackingParam.MocopiBodyAngleX);
            list.Add(FaceTrackingParam.MocopiBodyAngleY);
            list.Add(FaceTrackingParam.MocopiBodyAngleZ);
            list.Add(FaceTrackingParam.MocopiBodyPositionX);
            list.Add(FaceTrackingParam.MocopiBodyPositionY);
            list.Add(FaceTrackingParam.MocopiBodyPositionZ);
            list.Add(FaceTrackingParam.MocopiUpperArmLeftAngleY);
            list.Add(FaceTrackingParam.MocopiUpperArmLeftAngleZ);
            list.Add(FaceTrackingParam.MocopiUpperArmRightAngleY);
            list.Add(FaceTrackingParam.MocopiUpperArmRightAngleZ);
            list.Add(FaceTrackingParam.MocopiLowerArmLeftAngleX);
            list.Add(FaceTrackingParam.MocopiLowerArmLeftAngleY);
            list.Add(FaceTrackingParam.MocopiLowerArmLeftAngleZ);
            list.Add(FaceTrackingParam.MocopiLowerArmRightAngleX);
            list.Add(FaceTrackingParam.MocopiLowerArmRightAngleY);
            list.Add(FaceTrackingParam.MocopiLowerArmRightAngleZ);
            list.Add(FaceTrackingParam.MocopiUpperLegLeftAngleY);
            list.Add(FaceTrackingParam.MocopiUpperLegLeftAngleZ);
            list.Add(FaceTrackingParam.MocopiUpperLegRightAngleY);
            list.Add(FaceTrackingParam.MocopiUpperLegRightAngleZ);
            list.Add(FaceTrackingParam.MocopiLowerLegLeftAngleY);
            list.Add(FaceTrackingParam.MocopiLowerLegLeftAngleZ);
            list.Add(FaceTrackingParam.MocopiLowerLegRightAngleY);
            list.Add(FaceTrackingParam.MocopiLowerLegRightAngleZ);

            //SteamVR Stuff START
            list.Add(FaceTrackingParam.ControllerStickLeftX);
            list.Add(FaceTrackingParam.ControllerStickLeftY);
            list.Add(FaceTrackingParam.ControllerStickRightX);
            list.Add(FaceTrackingParam.ControllerStickRightY);
            list.Add(FaceTrackingParam.ControllerStickPressLeft);
            list.Add(FaceTrackingParam.ControllerStickPressRight);

            list.Add(FaceTrackingParam.ControllerDPadX);
            list.Add(FaceTrackingParam.ControllerDPadY);
            //Index Controller buttons
            list.Add(FaceTrackingParam.ControllerTriangle);
            list.Add(FaceTrackingParam.ControllerCross);
            list.Add(FaceTrackingParam.ControllerSquare);
            list.Add(FaceTrackingParam.ControllerCircle);
            //Shoulder buttons
            list.Add(FaceTrackingParam.ControllerShoulderLeft);
            list.Add(FaceTrackingParam.ControllerShoulderRight);
            //Trigger buttons
            list.Add(FaceTrackingParam.ControllerTriggerLeft);
            list.Add(FaceTrackingParam.ControllerTriggerRight);
            //Option buttons
            list.Add(FaceTrackingParam.ControllerOptionLeft);
            list.Add(FaceTrackingParam.ControllerOptionRight);
            //Home button
            list.Add(FaceTrackingParam.ControllerHome);
            //Touchpad Press
            list.Add(FaceTrackingParam.ControllerTouchPadPress);

            //OverallStateOfCtrlButtons
            list.Add(FaceTrackingParam.ControllerButtonsAnyLeft);
            list.Add(FaceTrackingParam.ControllerButtonsAnyRight);
            list.Add(FaceTrackingParam.ControllerButtonCountLeft);
            list.Add(FaceTrackingParam.ControllerButtonCountRight);
            //Index Knckles SPECIAL FEATURES!
            list.Add(FaceTrackingParam.ControllerLean);
            list.Add(FaceTrackingParam.ControllerThumbPosLeft);
            list.Add(FaceTrackingParam.ControllerThumbPosRight);
            list.Add(FaceTrackingParam.ControllerFingerPosLeft);
            list.Add(FaceTrackingParam.ControllerFingerPosRight);


            //Touchpad Specials
            list.Add(FaceTrackingParam.ControllerTouchPadTouchCount);
            list.Add(FaceTrackingParam.ControllerTouchPadFingerLeftActive);
            list.Add(FaceTrackingParam.ControllerTouchPadFingerRightActive);
            list.Add(FaceTrackingParam.ControllerTouchPadFingerLeftX);
            list.Add(FaceTrackingParam.ControllerTouchPadFingerLeftY);
            list.Add(FaceTrackingParam.ControllerTouchPadFingerRightX);
            list.Add(FaceTrackingParam.ControllerTouchPadFingerRightY);





            //Rotations
            list.Add(FaceTrackingParam.ControllerOrientationX);
            list.Add(FaceTrackingParam.ControllerOrientationY);
            list.Add(FaceTrackingParam.ControllerOrientationZ);
            //SteamVR Stuff END
            return list;
        }
        
        // Reached on every non-desktop platform and relies on Awake having installed a converter;
        // if the name lookup failed there, _converter is still null here.
        return _converter.OfferedParameters();
    }
    //In our default config file, do we try to make every possible parameter or only those it needs according to all Converters
    public List<FaceTrackingParamInfo.FaceTrackingParam> GetAllPossibleParams()
    {
        //DUPLICATE THE LIST JAJAJAJAJAJAJAJA
        List<FaceTrackingParam> list = new List<FaceTrackingParam>();

        //REQUIRED IF USING VMC
        list.Add(FaceTrackingParam.FacePositionX);
        // Matches the desktop branch of GetOfferedParametersInCurrentConverter entry for entry and
        // in the same order; the two lists must be edited together or desktop offerings and
        // default names drift apart.
        list.Add(FaceTrackingParam.FacePositionY);
        list.Add(FaceTrackingParam.FacePositionZ);
        list.Add(FaceTrackingParam.FaceAngleX);
        list.Add(FaceTrackingParam.FaceAngleY);
        list.Add(FaceTrackingParam.FaceAngleZ);
        list.Add(FaceTrackingParam.MouthSmile);
        list.Add(FaceTrackingParam.MouthOpen);
        list.Add(FaceTrackingParam.Brows);
        list.Add(FaceTrackingParam.TongueOut);

        //FROM MOCAP4FACE EYE SUPPORT
        list.Add(FaceTrackingParam.EyeOpenLeft);
        list.Add(FaceTrackingParam.EyeOpenRight);
        list.Add(FaceTrackingParam.EyeLeftX);
        list.Add(FaceTrackingParam.EyeLeftY);
        list.Add(FaceTrackingParam.EyeRightX);
        list.Add(FaceTrackingParam.EyeRightY);

        //MEDIAPIPE SPECIFIC PARAMS TEST
        list.Add(FaceTrackingParam.CheekPuff);
        list.Add(FaceTrackingParam.FaceAngry);
        list.Add(FaceTrackingParam.BrowLeftY);
        list.Add(FaceTrackingParam.BrowRightY);

        //Computer mouse cursor!Freedomware ftw
        list.Add(FaceTrackingParam.MousePositionX);
        list.Add(FaceTrackingParam.MousePositionY);

        //Voice detection VOICE FREQUENCY LISTENER!
        list.Add(FaceTrackingParam.VoiceVolume);
        list.Add(FaceTrackingParam.VoiceFrequency);
        list.Add(FaceTrackingParam.VoiceVolumePlusMouthOpen);
        list.Add(FaceTrackingParam.VoiceFrequencyPlusMouthSmile);
        list.Add(FaceTrackingParam.VoiceA);
        list.Add(FaceTrackingParam.VoiceI);
        list.Add(FaceTrackingParam.VoiceU);
        list.Add(FaceTrackingParam.VoiceE);
        list.Add(FaceTrackingParam.VoiceO);
        list.Add(FaceTrackingParam.VoiceSilence);


        // Appears in both lists after the voice entries, so the default-name order and the desktop
        // offering order stay aligned here too.
        list.Add(FaceTrackingParam.MouthX);

        //Hand Detection
        list.Add(FaceTrackingParam.HandLeftFound);
        list.Add(FaceTrackingParam.HandRightFound);
        list.Add(FaceTrackingParam.BothHandsFound);
        list.Add(FaceTrackingParam.HandDistance);
        list.Add(FaceTrackingParam.HandLeftPositionX);
        list.Add(FaceTrackingParam.HandLeftPositionY);
        list.Add(FaceTrackingParam.HandLeftPositionZ);
        list.Add(FaceTrackingParam.HandRightPositionX);
        list.Add(FaceTrackingParam.HandRightPositionY);
        list.Add(FaceTrackingParam.HandRightPositionZ);
        list.Add(FaceTrackingParam.HandLeftAngleX);
        list.Add(FaceTrackingParam.HandLeftAngleZ);
        list.Add(FaceTrackingParam.HandRightAngleX);
        list.Add(FaceTrackingParam.HandRightAngleZ);
        list.Add(FaceTrackingParam.HandLeftOpen);
        list.Add(FaceTrackingParam.HandRightOpen);
        list.Add(FaceTrackingParam.HandLeftFinger_1_Thumb);
        list.Add(FaceTrackingParam.HandLeftFinger_2_Index);
        list.Add(FaceTrackingParam.HandLeftFinger_3_Middle);
        list.Add(FaceTrackingParam.HandLeftFinger_4_Ring);
        list.Add(FaceTrackingParam.HandLeftFinger_5_Pinky);
        list.Add(FaceTrackingParam.HandRightFinger_1_Thumb);
        list.Add(FaceTrackingParam.HandRightFinger_2_Index);
        list.Add(FaceTrackingParam.HandRightFinger_3_Middle);
        list.Add(FaceTrackingParam.HandRightFinger_4_Ring);
        list.Add(FaceTrackingParam.HandRightFinger_5_Pinky);



        //mocopi stuff!
        list.Add(FaceTrackingParam.MocopiConnected);
        list.Add(FaceTrackingParam.MocopiHipAngleZ);
        list.Add(FaceTrackingParam.MocopiAngleX);
        list.Add(FaceTrackingParam.MocopiAngleY);
        list.Add(FaceTrackingParam.MocopiAngleZ);
        list.Add(FaceTrackingParam.MocopiBodyAngleX);
        list.Add(FaceTrackingParam.MocopiBodyAngleY);
        list.Add(FaceTrackingParam.MocopiBodyAngleZ);
        list.Add(FaceTrackingParam.MocopiBodyPositionX);
        list.Add(FaceTrackingParam.MocopiBodyPositionY);
        list.Add(FaceTrackingParam.MocopiBodyPositionZ);
        list.Add(FaceTrackingParam.MocopiUpperArmLeftAngleY);
        list.Add(FaceTrackingParam.MocopiUpperArmLeftAngleZ);
        list.Add(FaceTrackingParam.MocopiUpperArmRightAngleY);
        list.Add(FaceTrackingParam.MocopiUpperArmRightAngleZ);
        list.Add(FaceTrackingParam.MocopiLowerArmLeftAngleX);
        list.Add(FaceTrackingParam.MocopiLowerArmLeftAngleY);
        list.Add(FaceTrackingParam.MocopiLowerArmLeftAngleZ);
        list.Add(FaceTrackingParam.MocopiLowerArmRightAngleX);
        list.Add(FaceTrackingParam.MocopiLowerArmRightAngleY);
        list.Add(FaceTrackingParam.MocopiLowerArmRightAngleZ);
        list.Add(FaceTrackingParam.MocopiUpperLegLeftAngleY);
        list.Add(FaceTrackingParam.MocopiUpperLegLeftAngleZ);
        list.Add(FaceTrackingParam.MocopiUpperLegRightAngleY);
        list.Add(FaceTrackingParam.MocopiUpperLegRightAngleZ);
        list.Add(FaceTrackingParam.MocopiLowerLegLeftAngleY);
        list.Add(FaceTrackingParam.MocopiLowerLegLeftAngleZ);
        list.Add(FaceTrackingParam.MocopiLowerLegRightAngleY);
        list.Add(FaceTrackingParam.MocopiLowerLegRightAngleZ);

        //SteamVR Stuff START
        list.Add(FaceTrackingParam.ControllerStickLeftX);
        list.Add(FaceTrackingParam.ControllerStickLeftY);
        list.Add(FaceTrackingParam.ControllerStickRightX);
        list.Add(FaceTrackingParam.ControllerStickRightY);
        list.Add(FaceTrackingParam.ControllerStickPressLeft);
        list.Add(FaceTrackingParam.ControllerStickPressRight);

        list.Add(FaceTrackingParam.ControllerDPadX);
        list.Add(FaceTrackingParam.ControllerDPadY);
        //Index Controller buttons
        list.Add(FaceTrackingParam.ControllerTriangle);
        list.Add(FaceTrackingParam.ControllerCross);
        list.Add(FaceTrackingParam.ControllerSquare);
        list.Add(FaceTrackingParam.ControllerCircle);
        //Shoulder buttons
        list.Add(FaceTrackingParam.ControllerShoulderLeft);
        list.Add(FaceTrackingParam.ControllerShoulderRight);
        //Trigger buttons
        list.Add(FaceTrackingParam.ControllerTriggerLeft);
        list.Add(FaceTrackingParam.ControllerTriggerRight);
        //Option buttons
        list.Add(FaceTrackingParam.ControllerOptionLeft);
        list.Add(FaceTrackingParam.ControllerOptionRight);
        //Home button
        list.Add(FaceTrackingParam.ControllerHome);
        //Touchpad Press
        list.Add(FaceTrackingParam.ControllerTouchPadPress);

        //OverallStateOfCtrlButtons
        list.Add(FaceTrackingParam.ControllerButtonsAnyLeft);
        list.Add(FaceTrackingParam.ControllerButtonsAnyRight);
        list.Add(FaceTrackingParam.ControllerButtonCountLeft);
        list.Add(FaceTrackingParam.ControllerButtonCountRight);
        //Index Knckles SPECIAL FEATURES!
        list.Add(FaceTrackingParam.ControllerLean);
        list.Add(FaceTrackingParam.ControllerThumbPosLeft);
        list.Add(FaceTrackingParam.ControllerThumbPosRight);
        list.Add(FaceTrackingParam.ControllerFingerPosLeft);
        list.Add(FaceTrackingParam.ControllerFingerPosRight);


        //Touchpad Specials
        list.Add(FaceTrackingParam.ControllerTouchPadTouchCount);
        list.Add(FaceTrackingParam.ControllerTouchPadFingerLeftActive);
        list.Add(FaceTrackingParam.ControllerTouchPadFingerRightActive);
        list.Add(FaceTrackingParam.ControllerTouchPadFingerLeftX);
        list.Add(FaceTrackingParam.ControllerTouchPadFingerLeftY);
        list.Add(FaceTrackingParam.ControllerTouchPadFingerRightX);
        list.Add(FaceTrackingParam.ControllerTouchPadFingerRightY);





        //Rotations
        list.Add(FaceTrackingParam.ControllerOrientationX);
        list.Add(FaceTrackingParam.ControllerOrientationY);
        list.Add(FaceTrackingParam.ControllerOrientationZ);
        //SteamVR Stuff END
        return list;
    }
    #endregion
    /// <summary>
    /// Gets all parameter names that are default as defined by ConverterController
    /// </summary>
    /// <returns></returns>
    public List<string> GetAllDefaultParameterNames()
    {
        // Built once per controller instance. After that, edits to GetAllPossibleParams no longer
        // show up, and callers share and can mutate this one list.
        if (allDefaultParameterNameList == null)
        {
            allDefaultParameterNameList = new List<string>();

            // Draws on the fixed full parameter list whatever the platform or active converter, so
            // the defaults also cover parameters the current converter does not offer.
            List<FaceTrackingParam> list = GetAllPossibleParams();

            foreach (FaceTrackingParam param in list)
            {
                // Enum ToString yields the member name, so FaceTrackingParam.FacePositionX is
                // stored as "FacePositionX".
                allDefaultParameterNameList.Add(param.ToString());
            }
        }

        return allDefaultParameterNameList;
    }

    /// <summary>
    /// Returns a bool indicating whether passed string is default param name or not
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    public bool CheckIfNameIsDefaultParameter(string paramName)
    {
        // Null, empty or whitespace-only names are never treated as defaults, and this check runs
        // before the cache is built.
        if (StringHelper.IsNullOrEmptyOrWhitespace(paramName))
        {
            return false;
        }

        // A linear scan over the cached names; calling this first triggers the one-time build in
        // GetAllDefaultParameterNames.
        foreach (string name in GetAllDefaultParameterNames())
        {
            // The comparison ignores case, so "facepositionx" or "FACEPOSITIONX" both match the
            // default "FacePositionX".
            if (name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
