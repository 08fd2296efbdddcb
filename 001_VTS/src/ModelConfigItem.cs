/*
 * Drives one editor row that maps a face-tracking, special or plugin input value onto one Live2D
 * output parameter, and keeps a ParameterSetting in step with the row's widgets.
 * SetFromVTSParameterSetting fills the widgets from a setting and must run before Update, which
 * reads that setting. User handlers then write the changes back into the setting and end in
 * ModelConfigChanged, which reruns the validity checks and, once the row is initialized, tells the
 * owning tab. Each frame, only while the row is on screen and its tab is selected, Update finds
 * the current input value, clamps it and sends both values to the mapping animator. Input and
 * output pickers open a selection window tagged with a fresh event ID, and the result comes back
 * through OnItemSelectionEventOver.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Lean.Gui;
using Live2D.Cubism.Core;
using System;
using Live2D.Cubism.Framework;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using System.ComponentModel;
using UnityEngine.SceneManagement;

public class ModelConfigItem : MonoBehaviour
{
    /// <summary>
    /// Owning tab: it reports whether it is selected, does the bulk minimize, lists the Live2D
    /// parameters used by other rows and receives change notifications.
    /// </summary>
    public ConfigTab_VTSModel configTab;
    /// <summary>
    /// Makes the first HideIfOffScreen call apply SetEnabled whatever the visibility is; later
    /// calls apply it only when visibility changes.
    /// </summary>
    private bool isFirstVisibilityCheck = true;

    [Header("Param config")]
    public TextMeshProUGUI configItemName;
    public TextMeshProUGUI smoothingPercentageText;
    public TextMeshProUGUI inputParamText;
    public TextMeshProUGUI outputParamText;
    public TMP_InputField configItemNameInputField;
    public RectTransform smoothingSlider;
    public RectTransform smoothingBar;
    public LeanToggle InputToggle;
    public Image InputClampImage;
    public LeanToggle OutputToggle;
    public Image OutputClampImage;
    public LeanToggle BlinkToggle;
    public LeanToggle BreathToggle;
    public Animator paramMapAnimator;
    public Animator ConfigItemAnimator;
    public Camera UICamera;
    public GameObject MainContent;
    public GameObject MainContentShadow;

    /// <summary>
    /// Slider value from 0 to 100; it is written to paramSetting.Smoothing only when a drag ends.
    /// </summary>
    public int smoothingValue;
    /// <summary>
    /// Stays false until the first visible Update; ModelConfigChanged notifies configTab only while
    /// it is true, and SetEnabled clears it briefly so its clamp re-application sends no
    /// notification.
    /// </summary>
    public bool initialized = false;
    public bool currentlyDraggingSmoothingSlider = false;
    public ParamMappingController paramMappingController;
    public ARCoreToLive2DConverterController converterController;
    public CubismParameter live2DParam;
    private RectTransform rectTransform;

    /// <summary>
    /// Visibility from the previous HideIfOffScreen call, used to spot changes.
    /// </summary>
    private bool lastVisibilityCheckResult = false;

    /// <summary>
    /// Set by HideIfOffScreen; Update does nothing while it is false.
    /// </summary>
    private bool isVisible = false;
    /// <summary>
    /// Local copies of the clamp flags, so SetEnabled can re-apply the clamp images when the row is
    /// shown again.
    /// </summary>
    private bool clampIn = false;
    private bool clampOut = false;

    /// <summary>
    /// Input parameter name used for the face-tracking lookup in Update; it follows
    /// paramSetting.Input, and the "-" choice sets both to empty.
    /// </summary>
    private string converterOutputParam;
    private ParameterSetting paramSetting;

    private FaceTrackingData face;
    private FaceParameters faceParameters;
    private VTubeStudioModel model;

    /// <summary>
    /// Filled by CheckValidity; Update reads OutputValid before touching live2DParam.
    /// </summary>
    private ParamValidityState validityState;
    /// <summary>
    /// Valid is ModelValid &amp;&amp; InputValid &amp;&amp; OutputValid; Custom means the input
    /// names a plugin-created custom parameter.
    /// </summary>
    [System.Serializable]
    public struct ParamValidityState
    {
        public bool Valid;
        public bool Custom;
        public bool ModelValid;
        public bool InputValid;
        public bool OutputValid;
    }

    [Header("Widgets")]
    public Color ParamValidColor;
    public Color ParamInvalidColor;
    public Color ParamPluginColor;
    public Color EdgeArrowDefaultColor;
    public GameObject OutputDot;
    public GameObject InputDot;

    public ItemSelectionWindow ItemSelectionWindow;
    public GameObject OutputInvalidIndicator;
    public GameObject InputInvalidIndicator;
    public Image InputParamEdgeArrow;
    public GameObject ParamCustomIndicator;
    public GameObject BlendShapeIndicator;
    public SpecialParameters SpecialParams;

    /// <summary>
    /// False while SetFromVTSParameterSetting applies the clamps, so the clamp images are set at
    /// once with no fade and no change notification.
    /// </summary>
    private bool initializedItem = false;
    /// <summary>
    /// Event IDs of the open input and output pickers, which tell OnItemSelectionEventOver which
    /// picker a result belongs to.
    /// </summary>
    private string selectInputEventID;
    private string selectOutputEventID;
    /// <summary>
    /// Names of the output entries in the same order as the picker list, so a selected index maps
    /// back to a parameter name.
    /// </summary>
    private List<string> currentLive2DParamsForSelectionList;

    /// <summary>
    /// Creates the validity struct and the name list before any picker or validity check uses them.
    /// </summary>
    private void Start()
    {
        rectTransform = transform as RectTransform;
        validityState = new ParamValidityState();
        currentLive2DParamsForSelectionList = new List<string>();
    }

    private void Update()
    {
        // Rows that are off screen or on an unselected tab skip all per-frame work.
        if (!isVisible || !configTab.IsSelected())
        {
            return;
        }

        // On the first visible frame, re-applies the stored slider value and refreshes the
        // validity indicators.
        if (!initialized)
        {
            initialized = true;
            SetSmootingToValue(smoothingValue);
            CheckValidity();
        }

        // While dragging, the value is read back from the handle position every frame.
        if (currentlyDraggingSmoothingSlider)
            UpdateSmoothing();

        //Update Images depending on param data
        FaceTrackingParamInfo.FaceTrackingParam paramName = FaceTrackingParamInfo.GetParam(converterOutputParam);

        // Stays 0 if no source below supplies a value.
        float val = 0;
        bool paramWasValid = false;

        // Face tracking is the first source; with no faceParameters the lookup is skipped.
        if (faceParameters != null)
        {
            paramWasValid = faceParameters.TryGetFaceTrackingParameterValue(paramName, out val);
        }

        // Special parameters are tried only when face tracking found nothing.
        bool specialParamWasValid = false;
        if (!paramWasValid)
        {
            specialParamWasValid = SpecialParams.TryGetFaceSpecialParameterValue(paramName, out val);
        }

        // Data injected by plugins is keyed by the lower-cased input name, and when it is present
        // it replaces the value found so far.
        Dictionary<string, ActiveAPITrackingDataParam> cParams = Executor_InjectParameterDataRequest.GetCurrentTrackingData();
        string paramSettingIn = paramSetting.Input.ToLower();
        bool pluginParamWasValid = false;
        
        if (cParams.TryGetValue(paramSettingIn, out ActiveAPITrackingDataParam injectedParam))
        {
            // See if it's a CustomParam
            if (injectedParam.IsCustom())
            {
                // For a custom parameter, GetValue is given the parameter's default; for an
                // ordinary injected parameter it is given the value already found.
                CustomParam customParam = Executor_ParameterCreationRequest.TryGetCustomParam(paramSettingIn);
                val = injectedParam.GetValue(customParam.DefaultValue);
            }
            else
            {
                val = injectedParam.GetValue(val);
            }

            pluginParamWasValid = true;
        }

        // When no source matched, a custom parameter that has not been injected falls back to its
        // default; otherwise val stays 0.
        if (!paramWasValid && !specialParamWasValid && !pluginParamWasValid)
        {
            // See if it's a CustomParam that wasn't injected
            CustomParam customParam = Executor_ParameterCreationRequest.TryGetCustomParam(paramSettingIn);
            if (customParam != null)
            {
                val = customParam.DefaultValue;
            }
        }

        // Tobii overwrite will only overwrite if the param is one represented by Tobii
        TobiiController.GetTobiiOverwriteValueForParam(paramName, ref val);

        // Clamping uses the stored input range, before the value reaches the mapping widget.
        if (paramSetting.ClampInput)
        {
            val = MathExtensions.ClampBetween(val, paramSetting.InputRangeLower, paramSetting.InputRangeUpper);
        }

        paramMappingController.SetInValue(val);
        // Rescales the input from the mapping widget's lower and upper input values onto 0.2–0.8
        // for the "ParamIn" animator float.
        float valMapIn = MathExtensions.Map(val, paramMappingController.InputLower_Value, paramMappingController.InputUpper_Value, 0.2f, 0.8f);

        paramMapAnimator.SetFloat("ParamIn", valMapIn);

        // The output side is read only when live2DParam belongs to the loaded model.
        if (validityState.OutputValid)
        {
            float outVal = live2DParam.Value;
            paramMappingController.SetOutValue(outVal);
            float valMapOut = MathExtensions.Map(outVal, paramMappingController.OutputLower_Value, paramMappingController.OutputUpper_Value, 0.2f, 0.8f);
            paramMapAnimator.SetFloat("ParamOut", valMapOut);
        }
    }

    /// <summary>
    /// With Ctrl or Alt held, this hands its current state to the tab for a bulk change and does
    /// not toggle itself; otherwise it flips its own state, stores it and reports the change.
    /// </summary>
    public void ToggleMinimizeItem()
    {
        bool minState = ConfigItemAnimator.GetBool("minimize");

        //If ctrl or alt is pressed, set all other config items to the opposite state --> allows toggling all other params on and off by ctrl-clicking
        if (UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl) || UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt))
        {
            configTab.SetMinimizedForAll(this, minState);
        }
        else
        {
            minState = !minState;
            ConfigItemAnimator.SetBool("minimize", minState);
            paramSetting.Minimized = minState;
            ModelConfigChanged();
        }
    }

    /// <summary>
    /// Unlike ToggleMinimizeItem, this sets the animator and the setting but does not call
    /// ModelConfigChanged.
    /// </summary>
    public void SetMinimizedState(bool minimizedStateToSet)
    {
        ConfigItemAnimator.SetBool("minimize", minimizedStateToSet);
        paramSetting.Minimized = minimizedStateToSet;
    }

    /// <summary>
    /// Stores the tracking sources Update reads; a null faceParameters makes Update go straight to
    /// special parameters.
    /// </summary>
    internal void SetFaceTrackingData(FaceTrackingData face, FaceParameters faceParameters)
    {
        this.face = face;
        this.faceParameters = faceParameters;
    }

    /// <summary>
    /// Binds the row to a setting and model and fills every widget from the setting; newParam shows
    /// placeholders and notifies the tab instead of loading ranges.
    /// </summary>
    internal void SetFromVTSParameterSetting(VTubeStudioModel model, ParameterSetting paramSetting, bool newParam)
    {
        this.paramSetting = paramSetting;
        // SetName ends in ModelConfigChanged, so validity is computed here before model is
        // assigned; later calls recompute it.
        SetName(this.paramSetting.Name);

        //set folder checkmark visibility. using this method to incorporate all "update" steps in one function
        UpdateFolderState();

        converterOutputParam = this.paramSetting.Input;

        this.model = model;

        // live2DParam becomes null when the model has no parameter of that name.
        bool outputParamIsValid = model.NamedParams.TryGetValue(paramSetting.OutputLive2D, out live2DParam);

        bool inputIsDefaultParam = FaceTrackingParamInfo.IsDefaultInputParam(this.paramSetting.Input);
        bool inputIsCustomParam = Executor_ParameterCreationRequest.TryGetCustomParam(paramSetting.Input) != null;
        bool isBlendShapeParam = outputParamIsValid && paramIsBlendshape(live2DParam);
        bool inputParamIsValid = inputIsDefaultParam || inputIsCustomParam;

        SetSmootingToValue(this.paramSetting.Smoothing);
        // Applies the stored smoothing again 0.4 seconds later through SetInitialSmoothing.
        Invoke("SetInitialSmoothing", 0.4f);

        // initializedItem is still false here, so the clamp setters set alpha directly and send no
        // change notification.
        SetInputClamp(this.paramSetting.ClampInput);
        if (this.paramSetting.ClampInput)
            InputToggle.TurnOn();
        else
            InputToggle.TurnOff();

        SetOutputClamp(this.paramSetting.ClampOutput);
        if (this.paramSetting.ClampOutput)
            OutputToggle.TurnOn();
        else
            OutputToggle.TurnOff();

        if (this.paramSetting.UseBlinking)
            BlinkToggle.TurnOn();
        else
            BlinkToggle.TurnOff();

        if (this.paramSetting.UseBreathing)
            BreathToggle.TurnOn();
        else
            BreathToggle.TurnOff();

        inputParamText.text = this.paramSetting.Input;
        outputParamText.text = this.paramSetting.OutputLive2D;

        if (paramSetting.Minimized)
        {
            ConfigItemAnimator.SetBool("minimize", true);
        }

        // A new parameter has no input or output yet, so both labels show "..." in the invalid
        // color.
        if (newParam)
        {
            this.paramMappingController.InitializeNewParam();
            configTab.ModelConfigChanged();

            inputParamText.text = "...";
            outputParamText.text = "...";
            inputParamText.color = ParamInvalidColor;
            outputParamText.color = ParamInvalidColor;
            ParamCustomIndicator.SetActive(false);
            BlendShapeIndicator.SetActive(false);
        }
        else
        {
            // Only default tracking inputs have metadata ranges; custom or unknown inputs pass 0
            // for both limits.
            FaceTrackingParamInfo.MetaData paramMetaData = FaceTrackingParamInfo.GetMetaData(FaceTrackingParamInfo.GetParam(this.paramSetting.Input));
            float inputMin = inputIsDefaultParam ? paramMetaData.min : 0f;
            float inputMax = inputIsDefaultParam ? paramMetaData.max : 0f;

            float outputMin = outputParamIsValid ? live2DParam.MinimumValue : 0f;
            float outputMax = outputParamIsValid ? live2DParam.MaximumValue : 0f;

            // Stored ranges come first and the parameters' natural limits second, each given upper
            // before lower.
            this.paramMappingController.Initialize(this.paramSetting.InputRangeUpper, this.paramSetting.InputRangeLower, this.paramSetting.OutputRangeUpper, this.paramSetting.OutputRangeLower, inputMax, inputMin, outputMax, outputMin);

            ParamCustomIndicator.SetActive(inputIsCustomParam);
            InputParamEdgeArrow.color = inputIsCustomParam ? ParamPluginColor : EdgeArrowDefaultColor;

            BlendShapeIndicator.SetActive(isBlendShapeParam);

            inputParamText.color = !inputParamIsValid ? ParamInvalidColor : (inputIsCustomParam ? ParamPluginColor : ParamValidColor);

            // An empty input blanks both input range labels and their fields.
            if (StringHelper.IsNullOrEmpty(this.paramSetting.Input))
            {
                this.inputParamText.text = "...";
                this.paramMappingController.InputLower.text = string.Empty;
                this.paramMappingController.Field_InputLower.text = string.Empty;

                this.paramMappingController.InputUpper.text = string.Empty;
                this.paramMappingController.Field_InputUpper.text = string.Empty;
            }

            // An empty output blanks both output range labels and their fields.
            if (StringHelper.IsNullOrEmpty(this.paramSetting.OutputLive2D))
            {
                this.outputParamText.text = "...";
                this.paramMappingController.OutputLower.text = string.Empty;
                this.paramMappingController.Field_OutputLower.text = string.Empty;

                this.paramMappingController.OutputUpper.text = string.Empty;
                this.paramMappingController.Field_OutputUpper.text = string.Empty;
            }
        }

        // From here on, the clamp setters fade the images and report changes.
        initializedItem = true;
    }

    private void SetInitialSmoothing()
    {
        SetSmootingToValue(paramSetting.Smoothing);
    }

    /// <summary>
    /// Updates the header text, the edit field and the setting together, then reports the change.
    /// </summary>
    public void SetName(string newName)
    {
        configItemNameInputField.text = newName;
        configItemName.text = newName;
        paramSetting.Name = newName;
        ModelConfigChanged();
    }

    /// <summary>
    /// Only starts the hide animation; passing false skips the change notification.
    /// </summary>
    public void DeleteModelConfig(bool notifyDeleted = true)
    {
        ConfigItemAnimator.SetBool("show", false);

        if (notifyDeleted)
        {
            ModelConfigChanged();
        }
    }

    public void SmoothingSliderDragStarted()
    {
        currentlyDraggingSmoothingSlider = true;
    }

    public void SmoothingSliderDragEnded()
    {
        currentlyDraggingSmoothingSlider = false;

        // The filter is rebuilt only with a loaded model and valid output; its span is the
        // parameter's range, e.g. -30..30 gives paramSize 60.
        if (validityState.ModelValid && validityState.OutputValid)
        {
            float paramSize = Mathf.Abs(live2DParam.MaximumValue - live2DParam.MinimumValue);
            model.SmoothingFilters[live2DParam.name].SetFilterParams(new OneEuroFilter.OneEuroParams(smoothingValue, paramSize));
        }

        // The setting keeps the new value even when no filter could be updated.
        paramSetting.Smoothing = smoothingValue;
        ModelConfigChanged();
    }

    /// <summary>
    /// Shrinks the bar by the handle's own extents so the handle's travel maps to 0–100. E.g. bar
    /// -100..100 and handle -10..10 give -90..90; pos.x 0 gives InverseLerp 0.5, so 50. InverseLerp
    /// clamps to 0..1, and the int cast truncates, so 0.999 becomes 99.
    /// </summary>
    private void UpdateSmoothing()
    {
        Vector2 pos = smoothingSlider.anchoredPosition;

        Rect sliderRect = smoothingSlider.rect;
        Rect barRect = smoothingBar.rect;

        barRect.xMin -= sliderRect.xMin;
        barRect.xMax -= sliderRect.xMax;

        smoothingValue = (int)(Mathf.InverseLerp(barRect.xMin, barRect.xMax, pos.x) * 100f);
        smoothingPercentageText.text = smoothingValue.ToString();
    }

    /// <summary>
    /// Stores the value and moves the slider and its text to match.
    /// </summary>
    private void SetSmootingToValue(int value)
    {
        smoothingValue = value;

        this.smoothingSlider.SetValueTo(smoothingBar, smoothingPercentageText, ref value, value, 100, false);
    }

    /// <summary>
    /// Alpha 0.01 when clamping is on and 0.99 when off; after initialization it fades over 0.2 s
    /// and reports the change.
    /// </summary>
    public void SetInputClamp(bool newClamp)
    {
        clampIn = newClamp;

        float imageAlpha = (clampIn ? 0.01f : 0.99f);

        paramSetting.ClampInput = clampIn;

        if (initializedItem)
        {
            InputClampImage.CrossFadeAlpha(imageAlpha, 0.2f, false);
            ModelConfigChanged();
        }
        else
        {
            InputClampImage.GetComponent<CanvasRenderer>().SetAlpha(imageAlpha);
        }
    }

    /// <summary>
    /// Same as SetInputClamp, for the output clamp image and flag.
    /// </summary>
    public void SetOutputClamp(bool newClamp)
    {
        clampOut = newClamp;

        float imageAlpha = (clampOut ? 0.01f : 0.99f);

        paramSetting.ClampOutput = clampOut;

        if (initializedItem)
        {
            OutputClampImage.CrossFadeAlpha(imageAlpha, 0.2f, false);
            ModelConfigChanged();
        }
        else
        {
            OutputClampImage.GetComponent<CanvasRenderer>().SetAlpha(imageAlpha);
        }
    }

    /// <summary>
    /// Copies all four range values from the mapping widget whichever field changed.
    /// </summary>
    public void MappingValueChanged(TMP_InputField fieldThatWasChanged)
    {
        //set values in param settings
        paramSetting.InputRangeLower = paramMappingController.InputLower_Value;
        paramSetting.InputRangeUpper = paramMappingController.InputUpper_Value;

        paramSetting.OutputRangeLower = paramMappingController.OutputLower_Value;
        paramSetting.OutputRangeUpper = paramMappingController.OutputUpper_Value;

        ModelConfigChanged();
    }

    public void SetBlinking(bool blinkingOn)
    {
        paramSetting.UseBlinking = blinkingOn;
        ModelConfigChanged();
    }

    public void SetBreathing(bool breathingOn)
    {
        paramSetting.UseBreathing = breathingOn;
        ModelConfigChanged();
    }

    /// <summary>
    /// Shows or hides the row's content; on show it re-applies the clamp images with initialized
    /// cleared so no notification goes out, and leaves initialized true.
    /// </summary>
    private void SetEnabled(bool setEnabled)
    {
        MainContent.SetActive(setEnabled);
        MainContentShadow.SetActive(setEnabled);

        if (setEnabled)
        {
            initialized = false;

            SetInputClamp(clampIn);
            SetOutputClamp(clampOut);

            initialized = true;
        }
    }

    /// <summary>
    /// Returns current visibility and calls SetEnabled only on the first check or on a change. E.g.
    /// results true, true, false give SetEnabled(true), nothing, then SetEnabled(false).
    /// </summary>
    public bool HideIfOffScreen()
    {
        isVisible = rectTransform.IsVisibleFrom(UICamera);

        bool firstVisCheck = isFirstVisibilityCheck;

        if (isFirstVisibilityCheck)
        {
            isFirstVisibilityCheck = false;
            firstVisCheck = true;
        }
        else
        {
            firstVisCheck = (lastVisibilityCheckResult != isVisible);
        }

        lastVisibilityCheckResult = isVisible;

        if (firstVisCheck)
        {
            SetEnabled(isVisible);
        }

        return isVisible;
    }

    /// <summary>
    /// This will open the selection window for the parameter you'll get from the ARCore converter.
    /// Some parameters have no ARCore equivalent, so this needs to remain a separate selection
    /// </summary>
    public void OutputSelectClicked()
    {
        var selectableList = new List<ItemSelectionWindowEntry>();

        // Parameters used by other rows are listed but not selectable, except this row's own
        // current output.
        List<CubismParameter> currentLive2DParamsUsed = configTab.GetAllUsedLive2DParameters(false);

        // Cleared so indices match only this window's entries.
        currentLive2DParamsForSelectionList.Clear();

        string blendShapeParamTag = "<size=68%>" + L.GetString("blend_shape_live2d") + "</size>";

        // Add Live2D Params
        foreach (CubismParameter param in model.Live2DModel.Parameters)
        {
            // With display info the entry shows the display name over the raw name; without it,
            // only the raw name.
            CubismDisplayInfoParameterName name = param.GetComponent<CubismDisplayInfoParameterName>();
            string displayName = (name == null) ?
                ("<size=113%>" + param.name + "</size>") :
                ("<size=20%> \n</size><size=113%>" + name.Name + "</size><size=85%>\n" + param.name + "</size>");

            bool isBlendshape = paramIsBlendshape(param);
            string blendShapeTag = isBlendshape ? blendShapeParamTag : null;

            ItemSelectionWindowEntry cParam = new ItemSelectionWindowEntry();
            cParam.title = displayName;
            cParam.preSelected = param.Equals(live2DParam);
            // The preselected entry stays selectable even though it is in the used list.
            cParam.selectable = cParam.preSelected || !currentLive2DParamsUsed.Contains(param);
            cParam.subTitle = string.Format("Min: [{0}] - Max: [{1}]", param.MinimumValue, param.MaximumValue);
            cParam.tag = blendShapeTag;
            selectableList.Add(cParam);

            // Kept at the same index as its entry, for the lookup by selectedID.
            currentLive2DParamsForSelectionList.Add(param.name);
        }

        // A fresh ID per opening, so a result from an older window matches neither stored ID.
        selectOutputEventID = ItemSelectionWindow.EventID(System.Guid.NewGuid().ToString());

        ItemSelectionWindow.ShowForResult(selectOutputEventID,
                                            L.GetString("select_output_param"),
                                            selectableList,
                                            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
                                            allowCancel: true,
                                            allowFilter: true);
    }

    /// <summary>
    /// Builds the list as the "-" clearing entry, then tracking parameters, then plugin custom
    /// parameters.
    /// </summary>
    public void InputSelectClicked()
    {
        var selectableList = new List<ItemSelectionWindowEntry>();

        List<FaceTrackingParamInfo.FaceTrackingParam> availableParams = converterController.GetAllPossibleParams();

        // None entry for clearing
        var noneItem = new ItemSelectionWindowEntry();
        noneItem.title = "-";
        noneItem.preSelected = false;
        noneItem.selectable = true;
        noneItem.availableOn = TrackingParameterAvailability.All;
        selectableList.Add(noneItem);

        // Comprehensive
        foreach (FaceTrackingParamInfo.FaceTrackingParam p in availableParams)
        {
            bool includeParameter = true;

            // Parameters that need Mocopi are left out unless Mocopi parameters are enabled.
            if (FaceTrackingParamInfo.GetAvailablePlatforms(p) == TrackingParameterAvailability.RequiresMocopi)
            {
                if (!VTSMocopiController.ShowMocopiParameters())
                {
                    includeParameter = false;
                }
            }

            if (includeParameter)
            {
                var newEntry = new ItemSelectionWindowEntry();
                newEntry.title = FaceTrackingParamInfo.GetMetaData(p).name;
                // Preselects by comparing the enum name with the stored input, ignoring case.
                newEntry.preSelected = p.ToString().Equals(paramSetting.Input, StringComparison.OrdinalIgnoreCase);
                newEntry.selectable = true;
                newEntry.availableOn = FaceTrackingParamInfo.GetAvailablePlatforms(p);
                selectableList.Add(newEntry);
            }
        }

        foreach (CustomParam customParam in Executor_ParameterCreationRequest.GetCustomParams().Values)
        {
            var newEntry = new ItemSelectionWindowEntry();
            // Custom entries carry the creator on a second, smaller line; newInputSelected strips
            // it.
            newEntry.title = customParam.ParameterName + "\n<size=70%>" + customParam.CreatedBy + "</size>";
            newEntry.preSelected = customParam.ParameterName.Equals(paramSetting.Input, StringComparison.OrdinalIgnoreCase);
            newEntry.selectable = true;
            newEntry.tag = "Plugin";
            selectableList.Add(newEntry);
        }

        selectInputEventID = ItemSelectionWindow.EventID(System.Guid.NewGuid().ToString());

        ItemSelectionWindow.ShowForResult(selectInputEventID,
                                            L.GetString("select_input_param"),
                                            selectableList,
                                            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
                                            allowCancel: true,
                                            allowFilter: true);
    }

    /// <summary>
    /// Cancelled selections are ignored; input results use the selected text, output results use
    /// the index into currentLive2DParamsForSelectionList.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (!success)
        {
            return;
        }

        if (selectInputEventID != null && selectInputEventID.Equals(eventID))
        {
            // Input
            newInputSelected(selectedString);
        }
        else if (selectOutputEventID != null && selectOutputEventID.Equals(eventID))
        {
            // Output
            newOutputSelected(currentLive2DParamsForSelectionList[selectedID]);
        }
    }

    /// <summary>
    /// Text with a size tag is cut to its first line, so
    /// "MyParam\n&lt;size=70%&gt;Creator&lt;/size&gt;" becomes "MyParam".
    /// </summary>
    private void newInputSelected(string newInput)
    {
        if (newInput.Contains("</size>"))
        {
            var ignore = "\\r\\n";
            var splits = newInput.Split(new string[] { ignore, "\n" }, StringSplitOptions.RemoveEmptyEntries);
            newInput = splits[0];
        }

        // Exact, case-sensitive match with the stored input means nothing changed.
        if (newInput.Equals(paramSetting.Input))
        {
            // Nothing to do here
            return;
        }

        // The "-" entry is a bit special, this is the way to clear the Param
        bool isNoParamSelect = newInput.Equals("-");

        FaceTrackingParamInfo.FaceTrackingParam param;
        inputParamText.text = isNoParamSelect ? "..." : newInput;

        // Choosing "-" stores an empty input, which CheckInputValid treats as invalid unless it
        // resolves to a custom or default parameter.
        paramSetting.Input = isNoParamSelect ? "" : newInput;
        converterOutputParam = isNoParamSelect ? "" : newInput;

        param = FaceTrackingParamInfo.GetParam(paramSetting.Input);

        FaceTrackingParamInfo.MetaData metaData = isNoParamSelect ? FaceTrackingParamInfo.noItemMetaData : FaceTrackingParamInfo.GetMetaData(param);
        CustomParam customParam = null;
        bool isCustomParam = false;

        // A name that is not a tracking enum is looked up as a custom parameter; if none exists,
        // the empty metadata range is used.
        if (!isNoParamSelect && param == FaceTrackingParamInfo.FaceTrackingParam.UnknownParameter)
        {
            Debug.Log("Setting custom tracking param as input: " + paramSetting.Input);
            customParam = Executor_ParameterCreationRequest.TryGetCustomParam(paramSetting.Input);
            isCustomParam = customParam != null;

            if (!isCustomParam)
            {
                metaData = FaceTrackingParamInfo.noItemMetaData;
            }
        }

        // The custom parameter's own limits are used only for a found custom input; every other
        // case uses the metadata limits.
        float inputMin = (param != FaceTrackingParamInfo.FaceTrackingParam.UnknownParameter || isNoParamSelect || !isCustomParam) ? metaData.min : customParam.MinimumValue;
        float inputMax = (param != FaceTrackingParamInfo.FaceTrackingParam.UnknownParameter || isNoParamSelect || !isCustomParam) ? metaData.max : customParam.MaximumValue;

        // "-" blanks the min and max labels but still sets the range from the empty metadata.
        paramMappingController.InputMin.text = isNoParamSelect ? string.Empty : inputMin.ToString();
        paramMappingController.InputMax.text = isNoParamSelect ? string.Empty : inputMax.ToString();

        paramMappingController.SetInputLower(inputMin);
        paramMappingController.SetInputUpper(inputMax);
        paramSetting.InputRangeLower = inputMin;
        paramSetting.InputRangeUpper = inputMax;
        ModelConfigChanged();
    }

    /// <summary>
    /// Moves the smoothing filter from the old output name to the new one, with the stored
    /// smoothing and the new parameter's span.
    /// </summary>
    private void newOutputSelected(string newOutput)
    {
        if (newOutput.Equals(paramSetting.OutputLive2D))
        {
            // Nothing to do here
            return;
        }

        model.SmoothingFilters.Remove(paramSetting.OutputLive2D);
        outputParamText.text = newOutput;
        paramSetting.OutputLive2D = newOutput;

        // The name comes from the loaded model's parameter list, so the lookup is expected to
        // succeed.
        model.NamedParams.TryGetValue(paramSetting.OutputLive2D, out live2DParam);

        float paramSize = Mathf.Abs(live2DParam.MaximumValue - live2DParam.MinimumValue);
        model.SmoothingFilters.Add(paramSetting.OutputLive2D, new OneEuroFilter(new OneEuroFilter.OneEuroParams(paramSetting.Smoothing, paramSize)));

        // A new output resets the mapped range to the parameter's full range.
        float outputMin = live2DParam.MinimumValue;
        float outputMax = live2DParam.MaximumValue;
        paramMappingController.OutputMin.text = outputMin.ToString();
        paramMappingController.OutputMax.text = outputMax.ToString();
        paramMappingController.SetOutputLower(outputMin);
        paramMappingController.SetOutputUpper(outputMax);
        paramSetting.OutputRangeLower = outputMin;
        paramSetting.OutputRangeUpper = outputMax;
        ModelConfigChanged();
    }

    /// <summary>
    /// Always refreshes the validity indicators; the tab is told only after initialization.
    /// </summary>
    private void ModelConfigChanged()
    {
        CheckValidity();

        if (initialized)
        {
            configTab.ModelConfigChanged();
        }
    }

    /// <summary>
    /// Updates all 3 validity checks and the overall validity
    /// </summary>
    /// <returns>Returns the overall active state</returns>
    public bool CheckValidity()
    {
        CheckModelValid();
        CheckInputValid();
        CheckOutputValid();

        UpdateFolderState();

        validityState.Valid = validityState.ModelValid && validityState.InputValid && validityState.OutputValid;

        return validityState.Valid;
    }

    /// <summary>
    /// Returns whether the currently selected output param is valid
    /// </summary>
    private bool CheckOutputValid()
    {
        // The parameter must also exist by name in the currently loaded model, so a parameter left
        // over from another model counts as invalid.
        validityState.OutputValid = (CheckModelValid() && live2DParam != null && model.Live2DModel.Parameters.Any((param) => param.name.Equals(live2DParam.name)));
        bool isBlendshape = validityState.OutputValid ? paramIsBlendshape(live2DParam) : false;

        BlendShapeIndicator.SetActive(isBlendshape);

        // An invalid output blanks its range labels.
        if (!validityState.OutputValid)
        {
            this.paramMappingController.OutputMax.text = string.Empty;
            this.paramMappingController.OutputMin.text = string.Empty;
        }

        // Update indicators
        OutputInvalidIndicator.SetActive(!validityState.OutputValid);
        OutputDot.SetActive(validityState.OutputValid);
        outputParamText.color = validityState.OutputValid ? ParamValidColor : ParamInvalidColor;

        return validityState.OutputValid;
    }

    /// <summary>
    /// Returns whether the currently selected input param is valid
    /// </summary>
    private bool CheckInputValid()
    {
        // The custom lookup runs first; input is valid if it is a custom parameter or a default
        // tracking parameter.
        validityState.Custom = Executor_ParameterCreationRequest.TryGetCustomParam(paramSetting.Input) != null;
        validityState.InputValid = validityState.Custom || FaceTrackingParamInfo.IsDefaultInputParam(paramSetting.Input);

        if (!validityState.InputValid)
        {
            this.paramMappingController.InputMax.text = string.Empty;
            this.paramMappingController.InputMin.text = string.Empty;
        }

        // Update indicators
        InputInvalidIndicator.SetActive(!validityState.InputValid);
        InputDot.SetActive(validityState.InputValid);
        inputParamText.color = validityState.InputValid ? ParamValidColor : ParamInvalidColor;
        // Arrow and indicator are reset, then set by case: a valid custom input gets the plugin
        // color and indicator, a valid default input gets the default arrow color, and an invalid
        // input keeps the valid color on the arrow.
        InputParamEdgeArrow.color = ParamValidColor;

        ParamCustomIndicator.SetActive(false);

        if (validityState.Custom && validityState.InputValid)
        {
            inputParamText.color = ParamPluginColor;
            InputParamEdgeArrow.color = ParamPluginColor;
            ParamCustomIndicator.SetActive(true);
        }
        else if (!validityState.Custom && validityState.InputValid)
        {
            InputParamEdgeArrow.color = EdgeArrowDefaultColor;
            ParamCustomIndicator.SetActive(false);
        }

        return validityState.InputValid;
    }

    /// <summary>
    /// A null parameter is not a blend shape; otherwise Type 1 counts as one.
    /// </summary>
    private bool paramIsBlendshape(CubismParameter paramToCheck)
    {
        if (paramToCheck == null)
        {
            return false;
        }
        else
        {
            return paramToCheck.Type == 1;
        }
    }

    /// <summary>
    /// Returns whether there is a valid model loaded
    /// </summary>
    private bool CheckModelValid()
    {
        // Valid only with both the VTS model and its Live2D model present.
        validityState.ModelValid = (model != null && model.Live2DModel != null);
        return validityState.ModelValid;
    }

    public ParameterSetting GetParamSetting()
    {
        return paramSetting;
    }

    /// <summary>
    /// A null setting, null folder, empty folder or whitespace-only folder all clear the folder
    /// checkmark.
    /// </summary>
    public void UpdateFolderState()
    {
        string pFolder = paramSetting == null || paramSetting.Folder == null ? "" : paramSetting.Folder;
        bool folderIsValid = !StringHelper.IsNullOrEmptyOrWhitespace(pFolder);
        folderCheck.SetCheckmark(folderIsValid);
    }

    public UIFolderCheckmark folderCheck;
}
