/*
 * Drives every registered Live2D model once per frame from LateUpdate. It first collects parameter
 * targets from idle and one-shot animations, expressions and several face-tracking sources into
 * each model's ParamStateController, at fixed priorities. It then runs the controller and writes
 * the resulting values into the Live2D parameters, applying head-item multipliers and expression
 * multiply/add values, or the animation-window overrides. availableVTSModels holds the registered
 * models and their per-model value caches. UpdateModel, NewMainModelLoadStarted and
 * SceneItemModified add and remove models, and UpdateFaceTrackingData supplies the tracking inputs
 * that the per-frame steps read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;

public class Live2DModelAnimator : MonoBehaviour
{
    /// <summary>
    /// Mirror of availableVTSModels.Count, refreshed at the start of each LateUpdate; when it is
    /// zero the frame does no work at all.
    /// </summary>
    [SerializeField] private int modelCount;
    /// <summary>
    /// Assigned in Awake to the static CubismMotion3Json.OffsetGranularity, so it applies to every
    /// motion parsed through that class.
    /// </summary>
    private const float LIVE2D_ANIMATION_STEP_DOWN_KEYFRAME_OFFSET = 0.000001f;

    /// <summary>
    /// Fed each desktop frame by step_SetValuesForEffectsAndMocopi and read through the
    /// GetLast...Acceleration methods; both trackers are built with the same constructor argument.
    /// </summary>
    public ValueAccelerationTracker headAccelXTrackerForEffects = new ValueAccelerationTracker(0.09f);
    public ValueAccelerationTracker headAccelYTrackerForEffects = new ValueAccelerationTracker(0.09f);

    /// <summary>
    /// Keys are the models animated each frame; each value caches default, last-tracked and
    /// tracking-regained parameter values for that model.
    /// </summary>
    private Dictionary<VTubeStudioModel, LastKnownLive2DParamValues> availableVTSModels = new Dictionary<VTubeStudioModel, LastKnownLive2DParamValues>();
    /// <summary>
    /// Last faceFound flag passed to UpdateFaceTrackingData; it is only one of the sources that
    /// step_DoFaceLostBlend combines into hasTracking.
    /// </summary>
    [SerializeField] private bool faceFound;
    /// <summary>
    /// Recomputed at the start of every frame in step_DoFaceLostBlend and read by the later steps
    /// of the same frame.
    /// </summary>
    private bool hasTracking;
    private float lastHeadXForEffects, lastHeadYForEffects;
    private AnimationWindowLive2DParameterOverride paramOverride;
    private FaceTrackingData face;
    private FaceParameters faceParameters;
    private SpecialParameters specialParameters;
    /// <summary>
    /// A single SmoothDamp velocity; every model's blend call in step_DoFaceLostBlend reads and
    /// updates this same field.
    /// </summary>
    private float faceLostBlendVelocity;
    private TrackingLostBehaviour trackingLostBehaviour;
    /// <summary>
    /// Last model registered with ModelType MainModel; NewMainModelLoadStarted clears it.
    /// </summary>
    private VTubeStudioModel mainModel;
    private FaceFoundChecker faceFoundChecker;

    /// <summary>
    /// Awake runs before Start and before any LateUpdate, so the granularity is already set when
    /// the first frame is animated.
    /// </summary>
    private void Awake()
    {
        // See https://github.com/Live2D/CubismSdkForUnity/issues/79
        CubismMotion3Json.OffsetGranularity = LIVE2D_ANIMATION_STEP_DOWN_KEYFRAME_OFFSET;
    }

    /// <summary>
    /// The singletons are looked up once; step_DoInputPreProcessing calls TryAddValue on
    /// specialParameters directly, so that lookup must succeed before models are animated.
    /// </summary>
    private void Start()
    {
        specialParameters = SingletonMonoBehaviour<SpecialParameters>.Instance();
        paramOverride = SingletonMonoBehaviour<AnimationWindowLive2DParameterOverride>.Instance();
        faceFoundChecker = FaceFoundChecker.Instance();
    }

    /// <summary>
    /// LateUpdate runs after all Update calls, so tracking data pushed during Update this frame is
    /// already visible here.
    /// </summary>
    private void LateUpdate()
    {
        ProfileNVTX.Start("Live2DModelAnimator_LateUpdate");
        modelCount = availableVTSModels.Count;
        if (modelCount == 0)
        {
            ProfileNVTX.Stop();
            return;
        }
        trackingLostBehaviour = ConfigTab_Camera.GetTrackingLostBehaviour();

        // Order matters: hasTracking and FaceLostBlend are needed by the face-tracking step,
        // defaults are reset before animation curves write into the same cache, and the combined
        // voice/mouth inputs must exist before parameter settings read them.
        step_DoFaceLostBlend();
        step_SetValuesToDefault();
        step_SetValuesFromAnimation();
        step_SetValuesFromExpression();

        step_DoInputPreProcessing();
        step_SetValuesFromFaceTracking();
        step_SetValuesForEffectsAndMocopi();

        // When frozen, position movement and the parameter write-out are skipped, so the model
        // keeps last frame's values even though the targets above were already updated.
        if (PlatformHelper.IsDesktop && MultiSelectionWindow.ModelCurrentlyFrozen())
        {
            ProfileNVTX.Stop();
            return;
        }
        step_DoModelPositionMovement();

        foreach (VTubeStudioModel vtsModel in availableVTSModels.Keys)
        {
            ModelDefinitionJSON modelJSON = vtsModel.ModelJSON;
            bool isMainModel = vtsModel != mainModel;

            Live2DItemShift itemShifter = null;
            float currentMovementFade = 1;
            // For models on this branch, MovementFade moves at 3.8 per second toward 0 when frozen
            // and toward 1 otherwise; a full 0-to-1 change takes about 0.26 s.
            if (isMainModel)
            {
                // Evaluates true only when OnlyMoveWhenPinned is set and the item info is missing
                // or the item is not pinned.
                bool freezeItemShift = modelJSON.ItemSettings.OnlyMoveWhenPinned && (!modelJSON.ItemSettings.OnlyMoveWhenPinned || modelJSON.ItemSettings.ItemInfo == null || !modelJSON.ItemSettings.ItemInfo.IsPinned);
                modelJSON.ItemSettings.MovementFade = MathExtensions.Clamp01(modelJSON.ItemSettings.MovementFade + Time.deltaTime * 3.8f * (freezeItemShift ? -1 : 1));
                currentMovementFade = modelJSON.ItemSettings.MovementFade;
                itemShifter = vtsModel.ItemShiftController;
            }

            // Called once per model after every step_ method has written its Targets, and before
            // state.Value is read in the loop below.
            vtsModel.ParamStateController.ExecuteStateStep();

            bool overridesActive = paramOverride.OverridesActive();
            foreach (ModelParamState state in vtsModel.ParamStateController.ParamStates)
            {
                Live2DParamNames.Live2DParameterID itemShiftParamID = Live2DParamNames.Live2DParameterID.NonDefault;
                float currentItemMul = 1;
                if (isMainModel)
                {
                    // Only ParamAngleX, Y and Z count as head-shift parameters; their multiplier
                    // is scaled by the movement fade, so a multiplier of 0.8 at fade 0.5 becomes
                    // 0.4.
                    itemShiftParamID = step_GetItemMultiplierForParameter(state.Parameter, modelJSON, out currentItemMul, out bool isHeadShiftParameter);
                    if (isHeadShiftParameter)
                    {
                        currentItemMul = Mathf.Lerp(0, currentItemMul, currentMovementFade);
                    }
                }

                if (!overridesActive)
                {
                    // Missing expression entries fall back to multiplier 1 and additive 0.
                    float expressionMultiplier = vtsModel.ExpressionMixer.multiplyParameters.TryGetValue(state.Parameter, out Live2DExpressionMixer.ValueAndTarget mul) ? mul.Value : 1;
                    float expressionAdditive = vtsModel.ExpressionMixer.addParameters.TryGetValue(state.Parameter, out Live2DExpressionMixer.ValueAndTarget add) ? add.Value : 0;
                    // The model value gets the item multiplier, but the item shifter does not:
                    // with value 10, item multiplier 0.5, expression multiplier 2 and additive 1,
                    // the model gets 11 and the shifter gets 21.
                    vtsModel.SetLive2DParam(state.Parameter, (state.Value * currentItemMul * expressionMultiplier) + expressionAdditive);
                    itemShifter?.SetParam(itemShiftParamID, (state.Value * expressionMultiplier) + expressionAdditive);
                }
                else if (overridesActive)
                {
                    // While overrides are active, parameters without an override fall back to
                    // their default value, and overridden ones get the raw override with no
                    // multiplier or expression applied.
                    if (!paramOverride.HasOverride(state.Parameter))
                    {
                        vtsModel.SetLive2DParam(state.Parameter, state.Parameter.DefaultValue * currentItemMul);
                        itemShifter?.SetParam(itemShiftParamID, state.Parameter.DefaultValue);
                    }
                    else
                    {
                        float overrideValue = paramOverride.GetOverride(state.Parameter);
                        vtsModel.SetLive2DParam(state.Parameter, overrideValue);
                        itemShifter?.SetParam(itemShiftParamID, overrideValue);
                    }
                }
            }
        }
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// Resolves the parameter ID (a null Id is treated as empty) and returns the matching
    /// item-shift ID. ParamAngleX and ParamAngleZ multipliers are negated when the item is flipped,
    /// while ParamAngleY is never flipped. Every other parameter returns NonDefault with multiplier
    /// 1 and isItemTrackingParameter set to false.
    /// </summary>
    private Live2DParamNames.Live2DParameterID step_GetItemMultiplierForParameter(CubismParameter parameter, ModelDefinitionJSON modelJSON, out float itemMultiplier, out bool isItemTrackingParameter)
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_GetItemMultiplierForParameter");
        Live2DParamNames.Live2DParameterID paramID = Live2DParamNames.GetParamID(parameter.Id ?? string.Empty);

        isItemTrackingParameter = true;
        float flipOffset = 1;
        if (modelJSON.ItemSettings != null && modelJSON.ItemSettings.ItemInfo != null)
        {
            flipOffset = modelJSON.ItemSettings.ItemInfo.IsFlipped ? -1 : 1;
        }

        switch (paramID)
        {
            case Live2DParamNames.Live2DParameterID.ParamAngleX:
                itemMultiplier = modelJSON.ItemSettings.Multiplier_HeadAngleX * flipOffset;
                ProfileNVTX.Stop();
                return Live2DParamNames.Live2DParameterID.ParamAngleX;
            case Live2DParamNames.Live2DParameterID.ParamAngleY:
                itemMultiplier = modelJSON.ItemSettings.Multiplier_HeadAngleY;
                ProfileNVTX.Stop();
                return Live2DParamNames.Live2DParameterID.ParamAngleY;
            case Live2DParamNames.Live2DParameterID.ParamAngleZ:
                itemMultiplier = modelJSON.ItemSettings.Multiplier_HeadAngleZ * flipOffset;
                ProfileNVTX.Stop();
                return Live2DParamNames.Live2DParameterID.ParamAngleZ;
            default:
                isItemTrackingParameter = false;
                itemMultiplier = 1;
                ProfileNVTX.Stop();
                return Live2DParamNames.Live2DParameterID.NonDefault;
        }
    }

    /// <summary>
    /// Rewrites the whole lastKnownParamValueOrDefault cache every frame, before
    /// step_SetValuesFromAnimation passes that cache to the animation mixer.
    /// </summary>
    private void step_SetValuesToDefault()
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_SetValuesToDefault");
        foreach (KeyValuePair<VTubeStudioModel, LastKnownLive2DParamValues> kvp in availableVTSModels)
        {
            bool isCubismModel = !kvp.Key.UseLegacyPhysics; //Legacy cubism models need the full value range of the parameters (default values might not suffice)
            foreach (CubismParameter parameter in kvp.Key.Live2DModel.Parameters)
            {
                kvp.Value.lastKnownParamValueOrDefault[parameter] = isCubismModel ? parameter.DefaultValue : parameter.Value;
            }
        }
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// Writes the active regular expression values as prio_3_expression targets; the dictionary
    /// indexer throws if a returned parameter has no state entry.
    /// </summary>
    private void step_SetValuesFromExpression()
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_SetValuesFromExpression");
        foreach (VTubeStudioModel vtsModel in availableVTSModels.Keys)
        {
            foreach (KeyValuePair<CubismParameter, float> currentlyPlayingRegularExpressions in vtsModel.ExpressionMixer.GetCurrentRegularExpressionValues())
            {
                vtsModel.ParamStateController.ParamStateDictionary[currentlyPlayingRegularExpressions.Key].Targets[ModelParamStateController.IntPrio.prio_3_expression] = currentlyPlayingRegularExpressions.Value;
            }
        }
        ProfileNVTX.Stop();
    }

    private void step_DoFaceLostBlend()
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_DoFaceLostBlend");
        // Tracking counts as present if any single source reports a face: the webcam flag, Tobii,
        // an API plugin injecting data, or FaceFoundChecker.
        hasTracking = faceFound || TobiiEyeTrackerData.FaceFound || Executor_InjectParameterDataRequest.FaceFoundByAtLeastOneAPIPlugin() || FaceFoundChecker.FaceCurrentlyFound();

        // The blend eases toward 0 while a face is present and toward 1 when it is lost, over a
        // smooth time of 0.31 s; the result is clamped to [0,1].
        float target = hasTracking ? 0 : 1;
        // SmoothTime must be strictly greater than 0
        float blendDuration = 0.31f;
        foreach (KeyValuePair<VTubeStudioModel, LastKnownLive2DParamValues> kvp in availableVTSModels)
        {
            kvp.Key.FaceLostBlend = MathExtensions.ClampBetween(Mathf.SmoothDamp(kvp.Key.FaceLostBlend, target, ref faceLostBlendVelocity, blendDuration), 0f, 1f);
        }
        ProfileNVTX.Stop();
    }

    private void step_SetValuesFromAnimation()
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_SetValuesFromAnimation");
        foreach (KeyValuePair<VTubeStudioModel, LastKnownLive2DParamValues> kvp in availableVTSModels)
        {
            // The mixer receives the cache that was just reset to defaults, so animation curves
            // write on top of the defaults for this frame.
            kvp.Key.AnimationMixer.StepAnimationCurves(kvp.Value.lastKnownParamValueOrDefault);
        }
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// Publishes two combined inputs that parameter settings can use like any other tracking input.
    /// A missing source counts as absent rather than as zero, and the sums are not clamped.
    /// </summary>
    private void step_DoInputPreProcessing()
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_DoInputPreProcessing");
        // add mouthopen to voice volume
        float voiceVolume = 0, mouthOpen = 0;
        bool mouthOpenFound = false, voiceVolumeFound = false;
        if (faceParameters != null)
        {
            mouthOpenFound = faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, out mouthOpen);
        }
        if (specialParameters != null)
        {
            voiceVolumeFound = specialParameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceVolume, out voiceVolume);
        }
        float vvmo = 0;
        if (mouthOpenFound && voiceVolumeFound)
        {
            // With mouthOpen 0.4 and voiceVolume 0.3 the combined value is 0.7.
            vvmo = voiceVolume + mouthOpen;
        }
        else if (mouthOpenFound)
        {
            vvmo = mouthOpen;
        }
        else if (voiceVolumeFound)
        {
            vvmo = voiceVolume;
        }
        specialParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceVolumePlusMouthOpen, vvmo);

        // add mouthsmile to voice frequency
        float voiceFrequency = 0, mouthSmile = 0;
        bool mouthSmileFound = false, voiceFrequencyFound = false;
        if (faceParameters != null)
        {
            mouthSmileFound = faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile, out mouthSmile);
        }
        if (specialParameters != null)
        {
            voiceFrequencyFound = specialParameters.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceFrequency, out voiceFrequency);
        }
        if (PlatformHelper.IsSmartphone)
        {
            voiceFrequency = 0.5f; //wait for new API update on phone
        }
        float vfms = 0;
        if (mouthSmileFound && voiceFrequencyFound)
        {
            // Voice frequency is re-centred around 0.5 and doubled: with smile 0.2 and frequency
            // 0.75 the result is 0.2 + 0.5 = 0.7, while a frequency of 0.5 adds nothing.
            vfms = mouthSmile + (voiceFrequency - 0.5f) * 2f;
        }
        else if (mouthSmileFound)
        {
            vfms = mouthSmile;
        }
        else if (voiceFrequencyFound)
        {
            vfms = voiceFrequency;
        }
        specialParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceFrequencyPlusMouthSmile, vfms);
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// For each parameter setting of each model, picks an input value and pushes it through the
    /// input and output ranges into the tracking target. Regular face parameters are tried first,
    /// then special parameters. An API injection replaces either of these, and a custom parameter's
    /// default is used only when nothing else is found.
    /// </summary>
    private void step_SetValuesFromFaceTracking()
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_SetValuesFromFaceTracking");
        foreach (KeyValuePair<VTubeStudioModel, LastKnownLive2DParamValues> vtsModel in availableVTSModels)
        {
            // Forcing the blend to 1 makes non-special values fall fully back to the last known
            // tracked pose in calculateFaceTrackingValueForParam.
            if (trackingLostBehaviour == TrackingLostBehaviour.StayAtPoseUntilFaceFoundAgain && !hasTracking)
            {
                vtsModel.Key.FaceLostBlend = 1;
            }

            foreach (ParameterSetting vtsParam in vtsModel.Key.ModelJSON.ParameterSettings)
            {
                FaceTrackingParamInfo.FaceTrackingParam paramType = FaceTrackingParamInfo.GetParam(vtsParam.Input);
                float value = 0;

                bool normalApiTrackingParam = faceParameters != null && faceParameters.TryGetFaceTrackingParameterValue(paramType, out value);
                bool specialApiTrackingParam = false;
                if (!normalApiTrackingParam)
                {
                    specialApiTrackingParam = specialParameters != null && specialParameters.TryGetFaceSpecialParameterValue(paramType, out value);
                }

                Dictionary<string, ActiveAPITrackingDataParam> currentInjections = Executor_InjectParameterDataRequest.GetCurrentTrackingData();
                // The lowercased input name is the key for both the injected-data lookup and the
                // custom-parameter lookup.
                string strippedVTSParamName = vtsParam.Input.ToLower();
                bool injectApiTrackingParam = false;
                if (currentInjections.TryGetValue(strippedVTSParamName, out ActiveAPITrackingDataParam injectedParam))
                {
                    // Custom injections receive the custom parameter's default as their fallback,
                    // and others receive the value found so far.
                    if (injectedParam.IsCustom())
                    {
                        // Get default value of custom parameter.
                        CustomParam customParam = Executor_ParameterCreationRequest.TryGetCustomParam(strippedVTSParamName);
                        value = injectedParam.GetValue(customParam.DefaultValue);
                    }
                    else
                    {
                        value = injectedParam.GetValue(value);
                    }
                    injectApiTrackingParam = true;
                }

                bool customParameterFallbackValue = false;
                if (!normalApiTrackingParam && !specialApiTrackingParam && !injectApiTrackingParam)
                {
                    CustomParam foundCustomParam = Executor_ParameterCreationRequest.TryGetCustomParam(strippedVTSParamName);
                    if (foundCustomParam != null)
                    {
                        value = foundCustomParam.DefaultValue;
                        customParameterFallbackValue = true;
                    }
                }

                // check if another API provides information on "JawOpen" (VBridger, Webcam Bridge API)
                if (!injectApiTrackingParam && strippedVTSParamName != null && StringHelper.EQ(strippedVTSParamName, "JawOpen"))
                {
                    // Replaces the value with MouthOpen and marks it as a normal tracking value
                    // whenever no injection supplied this input.
                    normalApiTrackingParam = faceParameters != null && faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, out value);
                }

                // Tobii can change the value by reference and counts as a found source on its own.
                bool tobiiOverwrote = TobiiController.GetTobiiOverwriteValueForParam(paramType, ref value);

                if (normalApiTrackingParam || specialApiTrackingParam || injectApiTrackingParam || customParameterFallbackValue || tobiiOverwrote)
                {
                    if (vtsParam.ClampInput)
                    {
                        value = MathExtensions.ClampBetween(value, vtsParam.InputRangeLower, vtsParam.InputRangeUpper);
                    }

                    value = MathExtensions.Map(value, vtsParam.InputRangeLower, vtsParam.InputRangeUpper, vtsParam.OutputRangeLower, vtsParam.OutputRangeUpper);

                    if (vtsParam.ClampOutput)
                    {
                        value = MathExtensions.ClampBetween(value, vtsParam.OutputRangeLower, vtsParam.OutputRangeUpper);
                    }
                    if (StringHelper.IsNotNullOrEmpty(vtsParam.OutputLive2D))
                    {
                        // Injected and special inputs are passed as special, so they skip the
                        // face-lost blend.
                        calculateFaceTrackingValueForParam(vtsModel, vtsParam, value, true, specialApiTrackingParam || injectApiTrackingParam);
                    }
                }
                else
                {
                    // With no input found, breathing settings still get their breathing curve,
                    // blinking settings start from the upper output, and anything else falls back
                    // to the Live2D default, blended by the face-lost factor.
                    if (vtsParam.UseBreathing)
                    {
                        calculateFaceTrackingValueForParam(vtsModel, vtsParam, value, true, true);
                    }
                    else if (vtsParam.UseBlinking)
                    {
                        calculateFaceTrackingValueForParam(vtsModel, vtsParam, vtsParam.OutputRangeUpper, true, true);
                    }
                    else if(vtsParam.OutputLive2D != null)
                    {
                        if (vtsModel.Key.NamedParams.TryGetValue(vtsParam.OutputLive2D, out CubismParameter param))
                        {
                            calculateFaceTrackingValueForParam(vtsModel, vtsParam, param.DefaultValue, true, false);
                        }
                    }
                }
            }
        }
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// CurrentPosition is reset to InitialPosition every frame before movement is applied. Real
    /// face position is passed only when face data exists, overrides are inactive and the model
    /// uses position movement; otherwise a zero vector is passed.
    /// </summary>
    private void step_DoModelPositionMovement()
    {
        ProfileNVTX.Start("Live2DModelAnimator_step_DoModelPositionMovement");
        foreach (VTubeStudioModel vtsModel in availableVTSModels.Keys)
        {
            vtsModel.CurrentPosition = vtsModel.InitialPosition;

            if (face != null && faceParameters != null && !paramOverride.OverridesActive())
            {
                Dictionary<FaceTrackingParamInfo.FaceTrackingParam, float> tracked = faceParameters.GetAll();
                if (vtsModel.UsePositionMovement)
                {
                    // The dictionary indexer throws if any FacePosition key is missing from
                    // GetAll.
                    vtsModel.DoModelPositionMovement(vtsModel.PositionMovementMultiplier, new Vector3(tracked[FaceTrackingParamInfo.FaceTrackingParam.FacePositionX], tracked[FaceTrackingParamInfo.FaceTrackingParam.FacePositionY], tracked[FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ]), hasTracking);
                }
                else
                {
                    vtsModel.DoModelPositionMovement(vtsModel.PositionMovementMultiplier, new Vector3(0, 0, 0), hasTracking);
                }
            }
            else
            {
                vtsModel.DoModelPositionMovement(vtsModel.PositionMovementMultiplier, new Vector3(0, 0, 0), hasTracking);
            }
        }
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// Does nothing unless the output parameter exists on the model and has a smoothing filter, and
    /// filter is true. The filtered value is blended toward a fallback by FaceLostBlend
    /// (non-special only), then breathing or blinking is applied and the result is stored as the
    /// prio_2_tracking target.
    /// </summary>
    private void calculateFaceTrackingValueForParam(KeyValuePair<VTubeStudioModel, LastKnownLive2DParamValues> vtsModel, ParameterSetting vtsParam, float value, bool filter=true, bool isSpecial=true)
    {
        ProfileNVTX.Start("Live2DModelAnimator_calculateFaceTrackingValueForParam");
        bool parameterValid = vtsModel.Key.NamedParams.TryGetValue(vtsParam.OutputLive2D, out CubismParameter parameter);

        bool filterParameter = filter && vtsModel.Key.SmoothingFilters.ContainsKey(vtsParam.OutputLive2D);

        if (parameterValid && filterParameter)
        {
            value = filter ? vtsModel.Key.SmoothingFilters[vtsParam.OutputLive2D].Filter(value) : value;
            // The fallback is chosen in increasing precedence: the default value, then the active
            // idle target, then the value captured when tracking was regained, and under
            // StayAtPose the last tracked value.
            float parameterDefaultValueOrLastIdleValue = parameter.DefaultValue;
            //To smooth out the transition when tracking was lost and regained (idle animation value to tracking value), we use the latest target from a previously issued idle animation as the tracking default value (one with the same prio)
            ModelParamState paramState = vtsModel.Key.ParamStateController.ParamStateDictionary[parameter];
            if (paramState.Active[ModelParamStateController.IntPrio.prio_1_idle])
            {
                parameterDefaultValueOrLastIdleValue = paramState.Targets[ModelParamStateController.IntPrio.prio_1_idle];
            }

            if (vtsModel.Value.valuesWhenTrackingWasRegained.TryGetValue(parameter, out float valueTrackingWasLost))
            {
                parameterDefaultValueOrLastIdleValue = valueTrackingWasLost;
            }
            if (hasTracking)
            {
                vtsModel.Value.lastKnownParamValue[parameter] = value;
            }
            if (trackingLostBehaviour == TrackingLostBehaviour.StayAtPoseUntilFaceFoundAgain)
            {
                parameterDefaultValueOrLastIdleValue = vtsModel.Value.lastKnownParamValue.ContainsKey(parameter) ? vtsModel.Value.lastKnownParamValue[parameter] : parameterDefaultValueOrLastIdleValue;
            }
            if (!isSpecial)
            {
                // With blend 0.25, value 20 and fallback 0, the value becomes 20 × 0.75 + 0 × 0.25
                // = 15.
                value = (value * (1 - vtsModel.Key.FaceLostBlend)) + (parameterDefaultValueOrLastIdleValue * vtsModel.Key.FaceLostBlend);
            }
            // Breathing replaces the value completely, interpolating from the upper to the lower
            // output bound by BreathState; blinking then scales it by EyeOpening.
            value = vtsParam.UseBreathing ? Mathf.Lerp(vtsParam.OutputRangeUpper, vtsParam.OutputRangeLower, vtsModel.Key.BreathState) : value;
            value *= vtsParam.UseBlinking ? vtsModel.Key.BlinkController.EyeOpening : 1;
            vtsModel.Key.ParamStateController.ParamStateDictionary[parameter].Targets[ModelParamStateController.IntPrio.prio_2_tracking] = value;
        }
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// faceFound is always stored, but new face data replaces the old only while a face is found
    /// and the argument is non-null, so the last data stays in place after the face is lost.
    /// </summary>
    public void UpdateFaceTrackingData(bool faceFound, FaceTrackingData newFace, FaceParameters newFaceParameters)
    {
        this.faceFound = faceFound;
        if (faceFound)
        {
            if (newFace != null)
            {
                face = newFace;
            }
            if (newFaceParameters != null)
            {
                faceParameters = newFaceParameters;
            }
        }
        ProfileNVTX.Stop();
    }

    /// <summary>
    /// A null model means a new main model is starting to load. Registering a model that is already
    /// present discards its caches and starts it with fresh ones.
    /// </summary>
    public void UpdateModel(VTubeStudioModel newModel)
    {
        if (newModel == null)
        {
            NewMainModelLoadStarted();
            return;
        }
        // kill old model (if changed)
        if (availableVTSModels.TryGetValue(newModel, out LastKnownLive2DParamValues prev))
        {
            prev.lastKnownParamValueOrDefault.Clear();
            prev.valuesWhenTrackingWasRegained.Clear();
            prev.lastKnownParamValue.Clear();
            availableVTSModels.Remove(newModel);
        }
        if (newModel != null)
        {
            availableVTSModels.Add(newModel, new LastKnownLive2DParamValues());
            if (newModel.ModelType == VTubeStudioModelType.MainModel)
            {
                mainModel = newModel;
            }
        }
    }

    /// <summary>
    /// Only unregisters the main model; if it is not in the dictionary, mainModel is left as it is.
    /// </summary>
    public void NewMainModelLoadStarted()
    {
        if(mainModel != null && availableVTSModels.ContainsKey(mainModel))
        {
            availableVTSModels.Remove(mainModel);
            mainModel = null;
        }
    }

    /// <summary>
    /// Clears the captured regain values. Unless onlyClearValues is set, it stores the idle target
    /// of every parameter where both idle and tracking are active;
    /// calculateFaceTrackingValueForParam then uses these as the blend fallback.
    /// </summary>
    public void TrackingRegainedStoreAllParameterValues(bool onlyClearValues)
    {
        foreach (KeyValuePair<VTubeStudioModel, LastKnownLive2DParamValues> kvp in availableVTSModels)
        {
            kvp.Value.valuesWhenTrackingWasRegained.Clear();
            if (!onlyClearValues)
            {
                foreach (ModelParamState state in kvp.Key.ParamStateController.ParamStates)
                {

                    bool idleIsActive = state.Active[ModelParamStateController.IntPrio.prio_1_idle];
                    bool currentIsTracking = state.Active[ModelParamStateController.IntPrio.prio_2_tracking];
                    if (idleIsActive && currentIsTracking)
                    {
                        kvp.Value.valuesWhenTrackingWasRegained.Add(state.Parameter, state.Targets[ModelParamStateController.IntPrio.prio_1_idle]);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Only removals of Live2D items matter; the model is looked up under the item's parent
    /// transform and unregistered.
    /// </summary>
    public void SceneItemModified(SceneItem item, ItemController.ItemAction action)
    {
        if (item == null || item.ItemInfo == null || item.IsAnyVNet())
        {
            return;
        }
        if (action == ItemController.ItemAction.Removed)
        {
            if (item.ItemInfo.AssetType == ItemAssetType.Live2D)
            {
                // note: there should only be exactly one model.
                availableVTSModels.Remove(item.transform.parent.GetComponentInChildren<VTubeStudioModel>());
            }
        }
    }

    /// <summary>
    /// A null animation stops the given type; idle and one-shot types start their matching
    /// animation, and any other type does nothing.
    /// </summary>
    public void PlayAnimation(VTubeStudioModel vtsModel, Live2DAnimation newAnimation, Live2DAnimationType type, bool stopsOnLastFrame = false, float fadeOutAfterHotkey = -1)
    {
        ProfileNVTX.Start("Live2DModelAnimator_PlayAnimation");
        if (vtsModel == null)
        {
            ProfileNVTX.Stop();
            return;
        }
        if (newAnimation == null)
        {
            vtsModel.AnimationMixer.StopAnimation(type);
            ProfileNVTX.Stop();
            return;
        }
        if (type == Live2DAnimationType.IdleAnimation)
        {
            vtsModel.AnimationMixer.StartIdleAnimation(newAnimation);
            ProfileNVTX.Stop();
            return;
        }
        if (type == Live2DAnimationType.OneShotAnimation)
        {
            vtsModel.AnimationMixer.StartNormalAnimation(newAnimation, stopsOnLastFrame, fadeOutAfterHotkey);
        }
        ProfileNVTX.Stop();
    }

    public SpecialParameters GetSpecialParameter()
    {
        return specialParameters;
    }

    public FaceParameters GetFaceParameters()
    {
        return faceParameters;
    }

    /// <summary>
    /// Desktop only. Without face data both trackers are fed 0 at the current time. Otherwise head
    /// X is the average of FaceAngleX and FaceAngleZ and head Y is FaceAngleY, and the raw angles
    /// are also sent to the mocopi controller if that singleton exists.
    /// </summary>
    private void step_SetValuesForEffectsAndMocopi()
    {
        if (!PlatformHelper.IsDesktop) return;
        float time = Time.time;

        if (faceParameters == null || !faceFound)
        {
            lastHeadXForEffects = 0;
            lastHeadYForEffects = 0;
            headAccelXTrackerForEffects.Update(lastHeadXForEffects, time);
            headAccelYTrackerForEffects.Update(lastHeadYForEffects, time);
            return;
        }

        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, out float headXAngle);
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, out float headXZAngle);
        faceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, out float headYAngle);
        lastHeadXForEffects = MathExtensions.Average(headXAngle, headXZAngle);
        lastHeadYForEffects = headYAngle;
        headAccelXTrackerForEffects.Update(lastHeadXForEffects, time);
        headAccelYTrackerForEffects.Update(lastHeadYForEffects, time);

        VTSMocopiParamController instance = SingletonMonoBehaviour<VTSMocopiParamController>.Instance();
        instance?.SetNormalHeadXYZ(headXAngle, headYAngle, headXZAngle);
    }

    public float GetLastXEffectInput()
    {
        return lastHeadXForEffects;
    }
    public float GetLastYEffectInput()
    {
        return lastHeadYForEffects;
    }
    /// <summary>
    /// Returns the smoothed or the raw acceleration from the tracker updated in
    /// step_SetValuesForEffectsAndMocopi.
    /// </summary>
    public float GetLastXEffectInputAcceleration(bool smoothedVal)
    {
        return smoothedVal ? headAccelXTrackerForEffects.AccelerationSmoothed : headAccelXTrackerForEffects.Acceleration;
    }
    public float GetLastYEffectInputAcceleration(bool smoothedVal)
    {
        return smoothedVal ? headAccelYTrackerForEffects.AccelerationSmoothed : headAccelYTrackerForEffects.Acceleration;
    }

    /// <summary>
    /// Returns the current references, which may be null before tracking data or Start has set
    /// them.
    /// </summary>
    public Tuple<FaceParameters, SpecialParameters> GetNormalAndSpecialParameters()
    {
        return new Tuple<FaceParameters, SpecialParameters>(faceParameters, specialParameters);
    }
}
