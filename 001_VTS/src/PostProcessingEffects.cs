/*
 * Holds the configurable visual effects and drives them from the global strength. Start collects
 * every IConfigurableEntity component on EffectHolder and registers the enabled configs in
 * EffectState. UpdateWeight, fed by PostProcessingController, and config edits each open a
 * 3.5-second window in which Update refreshes every effect, pushes the weight to the providers and
 * notifies the UI. Every frame, mic volume scaled by strength is passed to the effect controllers.
 * SelectedEffectToConfigure turns one effect's config items into a MultiSelectionWindow request,
 * and MultiSelectWindowEvent writes the user's edits back into those items and handles done,
 * cancel and reset.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.Rendering.PostProcessing;
using System;

public class PostProcessingEffects : SingletonMonoBehaviour<PostProcessingEffects>, IMultiSelectionWindowResultReceiver
{

  /// <summary>
  /// Set in Start; the mic code in Update checks it for null, since Update can run before it is
  /// assigned.
  /// </summary>
  static SpecialParameters specialParams = null;

  public Effect_ModelGlitch GlitchEffectVFX = null;
  /// <summary>
  /// Loaded from ConfigManager in Start and written back when the warning is shown, so the warning
  /// appears at most once across sessions.
  /// </summary>
  private bool hasShownGlitchWarning = false;


  /// <summary>
  /// Static copy of currentStrength so GetCurrentStrength and the static mic checks can read it
  /// without an instance.
  /// </summary>
  private static float currentStrengthStatic = 0.0f;
  [Range(0, 1)] [SerializeField] private float currentStrength = 0.0f;
  private bool currentlyActive = false;


  [SerializeField] public bool shouldUpdatePostProcessing = false;
  private ConfigItemList currentlyConfiguringEffect = null;

  public PostProcessLayer PPLayer = null;
  public PostProcessVolume PPVolume = null;
  public PostProcessingUICard PostProcessingUI;

  public GameObject EffectHolder;
  /// <summary>
  /// A position in EffectState.CurrentConfigs, not the effect's ID; reloadConfigUI reopens the
  /// window with it.
  /// </summary>
  private int lastConfiguredEffectID = 0;
  [SerializeField] public PostProcessingEffectState EffectState;

  public EffectProviderController EffectProviders;

  /// <summary>
  /// Non-null only while a config window from this class is open; MultiSelectWindowEvent ignores
  /// every event while it is null.
  /// </summary>
  private MultiSelectionWindowRequest postProcessingEffectConfigRequest;
  static MultiSelectionWindow multiSelectionWindow;

  static string warningPostProcessingOff = "";




  private void Awake()
  {
    // Built before the early return so checkOnOffAndWarn has its text even where post-processing
    // is unsupported.
    warningPostProcessingOff = StringHelper.SizePercent(L.GetString("pp_effects_are_off_w"), 93);
    InitializeSingleton(this);
    if (!PlatformHelper.SupportsPostProcessing)
    {
      return;
    }
    EffectState.Initialize();
  }

  private void Start()
  {
    specialParams = SpecialParameters.Instance();

    if (PlatformHelper.SupportsPostProcessing)
    {

      hasShownGlitchWarning = ConfigManager.GetBool(ConfigManager.C_GENERAL_VFX_EXPERIMENTAL_SHOWN_WARNING);

      multiSelectionWindow = MultiSelectionWindow.GetInstance();

      EffectControllerMonoBehaviour.Initialize();


      // Every component implementing IConfigurableEntity gets InitAndGetConfig called, but only
      // non-null configs with Enabled set are added. List offsets used by
      // SelectedEffectToConfigure are positions in CurrentConfigs as filled here.
      EffectHolder.GetComponents(typeof(Component))
      .Where(x => x != null && typeof(IConfigurableEntity).IsAssignableFrom(x.GetType()))
      .Select(x => x as IConfigurableEntity)
      .ToList()
      .ForEach(x =>
      {
        initEffect(x.InitAndGetConfig());
      });



      // For two effects the log text reads 1) "A"    2) "B" followed by spaces.
      string effectNames = "";
      int numEffectsIn = 0;
      foreach (var item in EffectState.CurrentConfigs)
      {
        numEffectsIn++;
        effectNames += numEffectsIn.ToString() + ") \"" + item.Name + "\"    ";
      }
      Debug.Log(string.Format("{0} Initialized {1} visual effect{2}:    {3}",
        PostProcessingController.TAG, numEffectsIn, StringHelper.Plural(numEffectsIn), effectNames));
    }
    else
    {
      Debug.Log("" + PostProcessingController.TAG + " Skipped initializing visual effects. Initialized effects: 0.");
    }

  }

  private void initEffect(ConfigItemList effectConfig)
  {
    if (effectConfig != null && effectConfig.Enabled)
    {
      EffectState.Add(effectConfig);
    }
  }


  private void Update()
  {
    if (shouldUpdatePostProcessing)
    {
      // Effects are updated only during the 3.5 seconds after the last change; the weight and UI
      // calls run once a frame after them.
      foreach (var item in EffectState.CurrentConfigs)
      {
        item.EntityConfiguredByThisConfigList.UpdateEntity();
      }
      EffectProviders.Weight_UnityPostProcessing(currentStrength);

      PostProcessingUI.NumberOfActiveEffectMayHaveChanged();
    }



    // Mic values are passed only while strength is above 0.0001 and the voice volume parameter is
    // available. Raw and faded volume are each clamped to 0..1 and scaled by strength: volume 0.8
    // at strength 0.5 gives 0.4. Otherwise both are zeroed. The fade only advances inside this
    // branch, so after a pause it resumes from its last value.
    bool anyMicDataUsed = false;
    if (currentStrengthStatic > 0.0001f && specialParams != null &&
      specialParams.TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceVolume, out float micVolume))
    {
      micVolumeFade.Target = micVolume;
      micVolumeFade.Update();
      EffectControllerMonoBehaviour.SetCurrentMicValues((micVolume).Clamp01() * currentStrength, (micVolumeFade.Value).Clamp01() * currentStrength);
      anyMicDataUsed = true;
    }


    if (!anyMicDataUsed)
    {
      EffectControllerMonoBehaviour.SetCurrentMicValues(0, 0);
    }
  }




  /// <summary>
  /// Called by PostProcessingController on each fading frame. The stored strength ends up equal to
  /// the clamped input (0.25 stays 0.25), and each call reopens the 3.5-second update window.
  /// </summary>
  public void UpdateWeight(float realStrength)
  {
    realStrength = (realStrength * 1.0f).Clamp01();
    currentlyActive = realStrength > 0;
    currentStrength = (Mathf.Sqrt(realStrength) * 0f + realStrength * 1f).Clamp01();
    currentStrengthStatic = currentStrength;

    postProcessingUpdateRequired();
  }


  public void PostProcessingConfigUpdated()
  {
    postProcessingUpdateRequired();
  }


  public static float GetCurrentStrength()
  {
    return currentStrengthStatic;
  }



  /// <summary>
  /// CancelInvoke keeps only one pending stop, so repeated calls push the end of the window to 3.5
  /// seconds after the last call.
  /// </summary>
  private void postProcessingUpdateRequired()
  {
    shouldUpdatePostProcessing = true;
    CancelInvoke(nameof(stopPostProcessingUpdate));
    Invoke(nameof(stopPostProcessingUpdate), 3.5f);
  }


  private void stopPostProcessingUpdate()
  {
    shouldUpdatePostProcessing = false;
  }







  /// <summary>
  /// The argument indexes EffectState.CurrentConfigs; the chosen list is kept until the window
  /// finishes so that cancel and reset can reach it.
  /// </summary>
  public void SelectedEffectToConfigure(int listOffsetOfEffectToConfigure)
  {
    currentlyConfiguringEffect = EffectState.CurrentConfigs[listOffsetOfEffectToConfigure];


    // Help counts only when it is non-null and not empty or whitespace-only; otherwise no help
    // string is sent.
    bool hasHelp = currentlyConfiguringEffect.Help != null && !StringHelper.IsNullOrEmptyOrWhitespace(currentlyConfiguringEffect.Help)
               && currentlyConfiguringEffect.Help.Length > 0;

    postProcessingEffectConfigRequest = new MultiSelectionWindowRequest();
    postProcessingEffectConfigRequest.AllowedItems = -1;
    postProcessingEffectConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
    postProcessingEffectConfigRequest.ShowHelp = hasHelp;
    postProcessingEffectConfigRequest.HideCancelButton = !false;
    postProcessingEffectConfigRequest.HelpString = (hasHelp ? currentlyConfiguringEffect.Help : null);
    postProcessingEffectConfigRequest.ExplanationString = currentlyConfiguringEffect.Expl;
    postProcessingEffectConfigRequest.ShowAnimationGraph = false;
    postProcessingEffectConfigRequest.ShowAreYouSureOnSubmit = true;
    postProcessingEffectConfigRequest.AreYouSureOnSubmitText = null;
    postProcessingEffectConfigRequest.AskBeforSubmitFunction = null;
    postProcessingEffectConfigRequest.OkCheckFunction = null;
    postProcessingEffectConfigRequest.CancelCheckFunction = null;
    postProcessingEffectConfigRequest.ShowTopButton = true;
    postProcessingEffectConfigRequest.TopButtonText = L.GetString("btn_reset");
    postProcessingEffectConfigRequest.TopButtonHasCancel = false;
    postProcessingEffectConfigRequest.HasTopOnOffIndicator = true;
    // The indicator asks the effect's own GetActive, so it follows the entity's state and not a
    // copy.
    postProcessingEffectConfigRequest.TopOnOffIndicatorCallback = currentlyConfiguringEffect.EntityConfiguredByThisConfigList.GetActive;

    // One window row per config item, picked by DataType; the item itself is stored as GenericData
    // so events can map back to it. Items of any other type add no row.
    foreach (var item in currentlyConfiguringEffect.ConfigItems)
    {
      bool curHasHelp = item.Help != null && !StringHelper.IsNullOrEmptyOrWhitespace(item.Help);
      MultiSelectionRequestUIInfoType infoType = (curHasHelp ? MultiSelectionRequestUIInfoType.InfoButton : MultiSelectionRequestUIInfoType.None);
      string currentItemHelpString = (curHasHelp ? item.Help : null);

      if (item.DataType == ConfigItemType.Float)
      {
        var cur = (BaseConfigItem_Float)item;
        postProcessingEffectConfigRequest.AddNewItemWithIDFromBuilder()
              .SetRequestType(MultiSelectionRequestUIEntryType.Value)
              .SetInfoType(infoType)
              .SetFirstLine(item.Name)
              .SetSecondLine(item.Expl)
              .SetHelpLine(currentItemHelpString)
              .SetMinValue(cur.Min)
              .SetMaxValue(cur.Max)
              .SetDefaultValue(cur.Default)
              .SetCurrentValue(cur.Target)
              .SetInitialValue(cur.Target)
              .SetGenericData(item);
      }
      else if (item.DataType == ConfigItemType.Color)
      {
        var cur = (BaseConfigItem_Color)item;
        postProcessingEffectConfigRequest.AddNewItemWithIDFromBuilder()
              .SetRequestType(MultiSelectionRequestUIEntryType.Color)
              .SetInfoType(infoType)
              .SetFirstLine(item.Name)
              .SetSecondLine(item.Expl)
              .SetHelpLine(currentItemHelpString)
              .SetColorIncludeAlpha(cur.addAlpha)
              .SetDefaultColor(cur.Default)
              .SetCurrentColor(cur.Target)
              .SetInitialColor(cur.Target)
              .SetGenericData(item);
      }
      else if (item.DataType == ConfigItemType.Int)
      {
        // Int items reuse the value slider, restricted to whole numbers.
        var cur = (BaseConfigItem_Int)item;
        postProcessingEffectConfigRequest.AddNewItemWithIDFromBuilder()
              .SetRequestType(MultiSelectionRequestUIEntryType.Value)
              .SetInfoType(infoType)
              .SetFirstLine(item.Name)
              .SetSecondLine(item.Expl)
              .SetHelpLine(currentItemHelpString)
              .SetMinValue(cur.Min)
              .SetMaxValue(cur.Max)
              .SetDefaultValue(cur.Default)
              .SetCurrentValue(cur.Target)
              .SetInitialValue(cur.Target)
              .SetOnlyIntegers(true)
              .SetCurrentlyOn(true)
              .SetInitiallyOn(true)
              .SetGenericData(item);
      }
      else if (item.DataType == ConfigItemType.Bool)
      {
        var cur = (BaseConfigItem_Bool)item;
        postProcessingEffectConfigRequest.AddNewItemWithIDFromBuilder()
              .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
              .SetInfoType(infoType)
              .SetFirstLine(item.Name)
              .SetSecondLine(item.Expl)
              .SetHelpLine(currentItemHelpString)
              .SetCurrentlyOn(cur.Target)
              .SetInitiallyOn(cur.Target)
              .SetGenericData(item);
      }
      else if (item.DataType == ConfigItemType.String)
      {
        var cur = (BaseConfigItem_String)item;
        postProcessingEffectConfigRequest.AddNewItemWithIDFromBuilder()
              .SetRequestType(MultiSelectionRequestUIEntryType.TextRegular)
              .SetInfoType(infoType)
              .SetFirstLine(item.Name)
              .SetSecondLine(item.Expl)
              .SetHelpLine(currentItemHelpString)
              .SetInitialText(cur.Target)
              .SetCurrentText(cur.Target)
              .SetDefaultText(cur.Default)
              .SetGenericData(item);
      }
      else if (item.DataType == ConfigItemType.SceneItem)
      {
        // Scene items become a button row whose callback and caption come from the config item;
        // the text fields carry the current and default target.
        var cur = (BaseConfigItem_SceneItem)item;


        postProcessingEffectConfigRequest.AddNewItemWithIDFromBuilder()
              .SetRequestType(MultiSelectionRequestUIEntryType.GenericButton)
              .SetInfoType(infoType)
              .SetFirstLine(item.Name)
              .SetHelpLine(currentItemHelpString)
              .SetSecondLine(EffectControllerMonoBehaviour.EM.Invoke(cur.Target))
              .SetInitialText(cur.Target)
              .SetCurrentText(cur.Target)
              .SetDefaultText(cur.Default)
              .SetGenericButtonCallback(cur.GenericButtonCallback)
              .SetGenericButtonText(cur.GenericButtonText)
              .SetGenericData(item);
      }
    }





    // The one-time experimental warning applies only to the effect whose ID is "model_glitch". The
    // flag is saved before the delayed call, so it is not shown again even if the window closes
    // first.
    bool shouldShowGlitch = (currentlyConfiguringEffect != null
      && currentlyConfiguringEffect.ID != null && ("model_glitch").Equals(currentlyConfiguringEffect.ID));

    if (!hasShownGlitchWarning)
    {
      if (shouldShowGlitch && PlatformHelper.SupportsPostProcessing && GlitchEffectVFX != null)
      {
        hasShownGlitchWarning = true;
        ConfigManager.SetBool(ConfigManager.C_GENERAL_VFX_EXPERIMENTAL_SHOWN_WARNING, true);
        Invoke(nameof(showGlitchWarning), 0.21f);
      }
    }


    // Stored before the window opens so a reset can reopen the same effect.
    lastConfiguredEffectID = listOffsetOfEffectToConfigure;
    MultiSelectionWindow.GetInstance().ShowForResult(postProcessingEffectConfigRequest);
  }

  private void showGlitchWarning()
  {
    GlitchEffectVFX.ShowWarning();
  }






  /// <summary>
  /// Events that do not belong to the current request are ignored. Any matched event sets the
  /// shared FADE_TIME to 0, which PostProcessingController reads for its fades. After the switch,
  /// every matched event, including done and cancel, reopens the 3.5-second update window and marks
  /// the active preset as changed.
  /// </summary>
  public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
  {
    MultiSelectionItemData curData;
    if (postProcessingEffectConfigRequest != null && postProcessingEffectConfigRequest.TryGetData(id, out curData))
    {
      PostProcessingConstants.FADE_TIME = 0;
      switch (interaction.InteractionType)
      {
        case MultiSelectionRequestUIEntryInteractionType.Item_ChangedColor:
          {
            var item = (BaseConfigItem_Color)curData.GenericData;
            item.Target = interaction.NewItemColor;

            checkOnOffAndWarn();
          }
          break;
        case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
          {
            // Int values are truncated, so a slider value of 3.7 stores 3 in both Target and
            // Target_Float. Only value changes invoke the item's ChangeCallback.
            var item = (BaseConfigItem)curData.GenericData;
            if (item.DataType == ConfigItemType.Float)
            {
              ((BaseConfigItem_Float)item).Target = interaction.NewSliderValue;
            }
            else if (item.DataType == ConfigItemType.Int)
            {
              ((BaseConfigItem_Int)item).Target = (int)interaction.NewSliderValue;
              ((BaseConfigItem_Int)item).Target_Float = (int)interaction.NewSliderValue;
            }
            item?.ChangeCallback?.Invoke(item);

            checkOnOffAndWarn();
          }
          break;
        case MultiSelectionRequestUIEntryInteractionType.Item_ChangedText:
          {
            var item = (BaseConfigItem_String)curData.GenericData;
            item.Target = interaction.NewText;

            checkOnOffAndWarn();
          }
          break;
        case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
          {
            var item = (BaseConfigItem_Bool)curData.GenericData;
            item.Target = interaction.NewToggleState;

            checkOnOffAndWarn();
          }
          break;
        // Success keeps the edited targets, drops the request and returns to the effect list.
        case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
          postProcessingEffectConfigRequest.Dispose();
          postProcessingEffectConfigRequest = null;
          currentlyConfiguringEffect = null;

          checkOnOffAndWarn();

          PostProcessingUI.SelectPostProcessingEffectsButtonClicked();
          break;
        case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
          // Must run before the request is disposed and nulled, since it reads the request's
          // initial values and needs both fields non-null.
          resetToInitialValuesWhenWindowOpened();
          postProcessingEffectConfigRequest.Dispose();
          postProcessingEffectConfigRequest = null;
          currentlyConfiguringEffect = null;

          checkOnOffAndWarn();

          PostProcessingUI.SelectPostProcessingEffectsButtonClicked();
          break;
        case MultiSelectionRequestUIEntryInteractionType.Window_Top_Button_Clicked:
          // Defaults are applied while the request still exists; then the window is rebuilt so it
          // shows the reset values.
          resetCurrentlyConfiguringEffectToDefault();
          postProcessingEffectConfigRequest.Dispose();
          postProcessingEffectConfigRequest = null;
          currentlyConfiguringEffect = null;

          checkOnOffAndWarn();

          StartCoroutine(reloadConfigUI());
          break;
      }
      postProcessingUpdateRequired();

      PostProcessingUI.PresetNoLongerActive();
    }
  }

  /// <summary>
  /// The request is already null here, so any event the cancel raises back into
  /// MultiSelectWindowEvent is ignored. After two frames it polls up to 51 times, waiting 0.09 s
  /// each time the window is not ready (about 4.6 s at most), then one more frame. If the window is
  /// still not ready, the effect is not reopened.
  /// </summary>
  private IEnumerator reloadConfigUI()
  {
    multiSelectionWindow.CancelClicked();

    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    for (int i = 0; i < 51; i++)
    {
      if (!multiSelectionWindow.IsReady())
      {
        yield return new WaitForSeconds(0.09f);
      }
    }

    yield return new WaitForEndOfFrame();

    if (multiSelectionWindow.IsReady())
    {
      SelectedEffectToConfigure(lastConfiguredEffectID);
    }

  }


  /// <summary>
  /// Restores each item from the values the window recorded when it opened; Int values are
  /// truncated and scene items take the initial text. Nothing happens once the request or effect
  /// has been cleared.
  /// </summary>
  private void resetToInitialValuesWhenWindowOpened()
  {
    if (currentlyConfiguringEffect != null && postProcessingEffectConfigRequest != null)
    {
      foreach (var item in postProcessingEffectConfigRequest.DataList)
      {
        var param = (BaseConfigItem)item.GenericData;

        if (param.DataType == ConfigItemType.Float)
        {
          ((BaseConfigItem_Float)param).Target = item.InitialValue;
        }
        else if (param.DataType == ConfigItemType.Int)
        {
          ((BaseConfigItem_Int)param).Target = (int)item.InitialValue;
        }
        else if (param.DataType == ConfigItemType.Color)
        {
          ((BaseConfigItem_Color)param).Target = item.InitialColor;
        }
        else if (param.DataType == ConfigItemType.Bool)
        {
          ((BaseConfigItem_Bool)param).Target = item.InitiallyOn;
        }
        else if (param.DataType == ConfigItemType.String)
        {
          ((BaseConfigItem_String)param).Target = item.InitialText;
        }
        else if (param.DataType == ConfigItemType.SceneItem)
        {
          ((BaseConfigItem_SceneItem)param).Target = item.InitialText;
        }
      }

      postProcessingUpdateRequired();
    }
  }

  /// <summary>
  /// Each item linked to the open request resets its own target to default, then the update window
  /// reopens so the effects pick up the change.
  /// </summary>
  private void resetCurrentlyConfiguringEffectToDefault()
  {
    if (currentlyConfiguringEffect != null && postProcessingEffectConfigRequest != null)
    {
      foreach (var item in postProcessingEffectConfigRequest.DataList)
      {
        var param = (BaseConfigItem)item.GenericData;
        param.ResetTargetToDefault();
      }

      postProcessingUpdateRequired();

    }
  }


  /// <summary>
  /// Edits are not visible while strength is 0, so each one shows a short notice on the info bar
  /// for 1.35 seconds.
  /// </summary>
  private void checkOnOffAndWarn()
  {
    if (currentStrengthStatic <= 0)
    {
      InfoBar.GetInstance().ShowOnBar(warningPostProcessingOff, 1.35f);
    }
  }


  /// <summary>
  /// Static smoothing state for the mic volume, shared by all instances and advanced only when mic
  /// data is used.
  /// </summary>
  static FadeFloat micVolumeFade = new FadeFloat(0.0361f, 0);
}
