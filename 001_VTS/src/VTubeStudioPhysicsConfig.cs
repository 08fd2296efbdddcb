/*
 * Connects the physics section of the model settings UI to the loaded model. UpdateModel shows or
 * hides the panel and, one frame later, copies the model's physics values into the toggles and
 * sliders. While a slider is dragged, Update reads its value every frame and applies it live
 * through doPhysicsStateUpdate, but the value is written to the model and its JSON settings only
 * when the drag ends. Update also recalculates the wind every frame and writes it to
 * CubismPhysics.Wind. Most setters need a model to be loaded, and they report changes to the
 * config tab except while a model is being loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections;
using Lean.Gui;
using Live2D.Cubism;
using Live2D.Cubism.Framework.Physics;
using InfoWindowNamespace;

/// <summary>
/// VTube Studio Model Physics Config
/// Contains setup of the physics UI and possibility to change the physics settings
/// </summary>
public class VTubeStudioPhysicsConfig : MonoBehaviour
{
  private const string LOG_TAG = "[Live2DPhysics]";

  public ConfigTab_VTSModel configTab;
  public Image physicsDeactivationOverlay;
  public InfoWindowNamespace.InfoWindow infoWindow;

  // Internal values
  private bool usePhysics = false;
  private bool useLegacyPhysics = false;
  /// <summary>
  /// Passed to the slider helpers as the top of each slider's range.
  /// </summary>
  private int MAX_PHYSICS = 100;

  public TextMeshProUGUI textPhysicsStrength;
  public TextMeshProUGUI textPhysicsWind;
  public TextMeshProUGUI textDraggingPhysics;
  public RectTransform sliderPhysicsStrength;
  public RectTransform sliderPhysicsWind;
  public RectTransform sliderDraggingPhysics;
  public RectTransform barPhysicsStrength;
  public RectTransform barPhysicsWind;
  public RectTransform barDraggingPhysics;
  private bool draggingSliderPhysicsStrength = false;
  private bool draggingSliderPhysicsWind = false;
  private bool draggingSliderDraggingPhysics = false;
  public int physicsStrengthValue = 0;
  public int windStrengthValue = 0; // Not stored to model, stored to physics and to physics UI
  public int draggingPhysicsValue = 0;

  public LeanToggle useToggle;
  public LeanToggle useLegacyPhysicsToggle;
  public LeanToggle useMultiThreadedPhysicsToggle;

  private CanvasGroup group;
  private VTubeStudioModel vtsModel = null;
  /// <summary>
  /// True only during the synchronous body of UpdateModel; setters check it to avoid reporting a
  /// change while the UI is being filled from the model.
  /// </summary>
  private bool loadingModel = false;
  public GameObject PhysicsFPSOptionSelectionGroup;

  // Start is called before the first frame update
  void Start()
  {
    // Keeps the panel invisible and not interactable until UpdateModel supplies a model.
    group = gameObject.GetComponent<CanvasGroup>();
    group.alpha = 0f;
    group.interactable = false;
  }

  /// <summary>
  /// Writes the flag to the field, the model and its JSON settings, then reapplies the physics
  /// state so the change takes effect at once.
  /// </summary>
  public void SetUsePhysics(bool use)
  {
    this.usePhysics = use;
    vtsModel.UsePhysics = use;
    vtsModel.ModelJSON.PhysicsSettings.Use = use;
    physicsDeactivationOverlay.gameObject.SetActive(!usePhysics);
    doPhysicsStateUpdate();
    if (!loadingModel)
    {
      ModelConfigChanged();
    }
  }

  public void SetUseLegacyPhysics(bool use)
  {
    this.useLegacyPhysics = use;
    vtsModel.UseLegacyPhysics = use;
    vtsModel.ModelJSON.PhysicsSettings.UseLegacyPhysics = use;
    if (!loadingModel)
    {
      ModelConfigChanged();
    }
  }

  public enum Live2DPhysicsFPSOption
  {
    FPS_30,
    FPS_60,
    FPS_120,
    FPS_SAME_AS_GAME
  }

  public void SetPhysicsFPS(int fpsOption)
  {
    // Anything outside the four enum values falls back to following the game frame rate; for
    // example 7 becomes 3, FPS_SAME_AS_GAME.
    if (fpsOption < 0 || fpsOption > 3) fpsOption = (int)Live2DPhysicsFPSOption.FPS_SAME_AS_GAME;
    var physicsOption = (Live2DPhysicsFPSOption)fpsOption;

    // Stored as the plain int, which doPhysicsStateUpdate casts back to the enum.
    vtsModel.ModelJSON.PhysicsSettings.Live2DPhysicsFPS = fpsOption;
    Debug.Log($"{LOG_TAG} Live2D Physics FPS setting: \"{physicsOption.ToString()}\"");
    if (!loadingModel)
    {
      ModelConfigChanged();
    }

    doPhysicsStateUpdate();
  }

  public void PhysicsSliderDragStarted(string sliderName)
  {
    SetSliderStateByName(sliderName, true);
  }

  /// <summary>
  /// Dragging changes only the live values; here all three slider values are saved to the model and
  /// its JSON and the change is reported once.
  /// </summary>
  public void PhysicsSliderDragEnded(string sliderName)
  {
    SetSliderStateByName(sliderName, false);
    vtsModel.PhysicsStrength = physicsStrengthValue;
    vtsModel.WindStrength = windStrengthValue;
    vtsModel.DraggingPhysicsStrength = draggingPhysicsValue;
    vtsModel.ModelJSON.PhysicsSettings.PhysicsStrength = physicsStrengthValue;
    vtsModel.ModelJSON.PhysicsSettings.WindStrength = windStrengthValue;
    vtsModel.ModelJSON.PhysicsSettings.DraggingPhysicsStrength = draggingPhysicsValue;
    ModelConfigChanged();

    if (sliderName != null && sliderName.EQ("PhysicsStrength"))
    {
      var infoText = (L.GetString("conf_change_warn_a") + "\n\n\n" + L.GetString("conf_change_warn_b"));
      // The warning is shown only when the info window reports the message is not already in its
      // do-not-show list.
      if (!InfoWindow.Instance().CheckIfMessageIsInDoNotShowListAndAdd_External(infoText))
      {
        InfoWindow.Instance().ShowInfo(infoText + " ", null, false, false, -1, "m_inf_b_1");
      }
    }
  }

  private void SetSliderStateByName(string sliderName, bool setTo)
  {
    // The names must match the strings the slider events pass in exactly as written here,
    // including "WindStength"; any other name is only logged, and its slider never updates.
    switch (sliderName)
    {
      case "PhysicsStrength":
        draggingSliderPhysicsStrength = setTo;
        break;
      case "WindStength":
        draggingSliderPhysicsWind = setTo;
        break;
      case "DraggingPhysicsStrength":
        draggingSliderDraggingPhysics = setTo;
        break;
      default:
        Debug.Log($"{LOG_TAG} Slider ID unknown: " + sliderName);
        break;
    }
  }

  void Update()
  {
    if (draggingSliderPhysicsStrength)
    {
      sliderPhysicsStrength.UpdateValueBySliderPos(barPhysicsStrength,
        textPhysicsStrength, ref physicsStrengthValue, MAX_PHYSICS, false);

      // Values within 3 of the midpoint snap to it, so 48 becomes 50 and the slider is moved to
      // show it.
      if (Mathf.Abs(physicsStrengthValue - 50) <= 3)
      {
        physicsStrengthValue = 50;
        sliderPhysicsStrength.SetValueTo(barPhysicsStrength,
          textPhysicsStrength, ref physicsStrengthValue, physicsStrengthValue, MAX_PHYSICS, false);
      }

      // Update live
      doPhysicsStateUpdate();
    }

    if (draggingSliderPhysicsWind)
    {
      sliderPhysicsWind.UpdateValueBySliderPos(barPhysicsWind,
        textPhysicsWind, ref windStrengthValue, MAX_PHYSICS, false);

      // Wind and dragging strength snap to 0 instead, so a value of 2 becomes 0 and the wind turns
      // off.
      if (Mathf.Abs(windStrengthValue) <= 3)
      {
        windStrengthValue = 0;
        sliderPhysicsWind.SetValueTo(barPhysicsWind,
          textPhysicsWind, ref windStrengthValue, windStrengthValue, MAX_PHYSICS, false);
      }

      // Update live
      doPhysicsStateUpdate();
    }

    if (draggingSliderDraggingPhysics)
    {
      sliderDraggingPhysics.UpdateValueBySliderPos(barDraggingPhysics,
        textDraggingPhysics, ref draggingPhysicsValue, MAX_PHYSICS, false);

      if (Mathf.Abs(draggingPhysicsValue) <= 3)
      {
        draggingPhysicsValue = 0;
        sliderDraggingPhysics.SetValueTo(barDraggingPhysics,
          textDraggingPhysics, ref draggingPhysicsValue, draggingPhysicsValue, MAX_PHYSICS, false);
      }

      // Update live
      doPhysicsStateUpdate();
    }

    // Runs every frame, not just while dragging, so the wind keeps moving and an API override can
    // take effect with no slider input.
    calculateWind();
  }

  public void UpdateModel(VTubeStudioModel newModel)
  {
    // Setters called during this method do not report a config change.
    this.loadingModel = true;
    this.vtsModel = newModel;
    if (vtsModel == null)
    {
      group.alpha = 0f;
      group.interactable = false;
      gameObject.SetActive(false);
    }
    else
    {
      gameObject.SetActive(true);
      group.alpha = 1f;
      group.interactable = true;
      // The UI values are filled in by the coroutine after the frame ends, so for one frame the
      // panel shows the previous values.
      StartCoroutine("SetUIValuesAccordingToModel");
    }
    this.loadingModel = false;
  }
  // Execute at end of frame since otherwise the layout doesn't update
  IEnumerator SetUIValuesAccordingToModel()
  {
    yield return new WaitForEndOfFrame();
    if (vtsModel != null)
    {
      // Copy values
      usePhysics = vtsModel.UsePhysics;
      useLegacyPhysics = vtsModel.UseLegacyPhysics;

      physicsDeactivationOverlay.gameObject.SetActive(!usePhysics);

      useToggle.On = usePhysics;
      useLegacyPhysicsToggle.On = useLegacyPhysics;

      sliderPhysicsStrength.SetValueTo(barPhysicsStrength, textPhysicsStrength,
        ref physicsStrengthValue, vtsModel.PhysicsStrength, MAX_PHYSICS, false);
      sliderPhysicsWind.SetValueTo(barPhysicsWind, textPhysicsWind,
        ref windStrengthValue, vtsModel.WindStrength, MAX_PHYSICS, false);
      sliderDraggingPhysics.SetValueTo(barDraggingPhysics, textDraggingPhysics,
        ref draggingPhysicsValue, vtsModel.DraggingPhysicsStrength, MAX_PHYSICS, false);

      // The stored FPS int selects the child radio button in the same order as the enum.
      this.PhysicsFPSOptionSelectionGroup.ActivateRadioButtonChild(vtsModel.ModelJSON.PhysicsSettings.Live2DPhysicsFPS);

      doPhysicsStateUpdate();
      calculateWind();
    }
  }

  private void ModelConfigChanged()
  {
    configTab.ModelConfigChanged();
  }

  /// <summary>
  /// Needs vtsModel to be set. When physics is off, the model's runtime strengths are set to 0 but
  /// its JSON settings are left alone, so turning physics back on restores the slider values.
  /// </summary>
  private void doPhysicsStateUpdate()
  {
    var physicsController = vtsModel.GetComponentInChildren<CubismPhysicsController>();
    if (physicsController != null)
    {
      var physicsOption = (Live2DPhysicsFPSOption)vtsModel.ModelJSON.PhysicsSettings.Live2DPhysicsFPS;
      physicsController.SetPhysicsFPSSetting(physicsOption);
    }

    if (!usePhysics)
    {
      CubismPhysics.Wind = Vector2.zero;
      vtsModel.DraggingPhysicsStrength = 0;
      vtsModel.PhysicsStrength = 0;
      windTarget = Vector2.zero;
      windTarget = Vector2.zero;
      WindStrength = 0;
    }
    else
    {
      // A slider value of 100 gives 100 / 500 × 1.93 = 0.386; a value of 0 turns the wind off
      // through UseWind.
      WindStrength = windStrengthValue / 500f * 1.93f;
      UseWind = WindStrength >= 0.001f;
      // UseWind is decided before clamping, so a negative value turns the wind off instead of
      // being raised to 0.
      WindStrength = WindStrength.ClampBetween(0, 1.5f);

      vtsModel.DraggingPhysicsStrength = draggingPhysicsValue;
      vtsModel.PhysicsStrength = physicsStrengthValue;
    }

  }

  [Range(0, 1)]
  public float WindStrength = 0.0f;

  private bool UseWind = false;

  private Vector2 windTarget;

  private Vector2 currentWind;

  private Vector2 windVelocity;

  private void calculateWind()
  {
		// An override value of 0 or higher, on desktop only, takes the place of the slider; it is
		// scaled the same way as the slider value.
		bool useWindAPIOverride = PlatformHelper.IsDesktop && CubismPhysics.PhysicsWind_API_Override > -0.001f;
    if (UseWind || useWindAPIOverride)
    {
      float windStrength = WindStrength;
      if (useWindAPIOverride) windStrength = CubismPhysics.PhysicsWind_API_Override / 500f * 1.93f;

      // The normalized vector is (1, 0) or (−1, 0) depending on the sign of the first sine, so the
      // wind blows only sideways, with a strength of up to 1.2 × windStrength that swings with the
      // second sine.
      windTarget = windStrength *
      (1.2f * new Vector2(Mathf.Sin(Time.time * 1.3f + 0.4f), 0.0f).normalized *
       Mathf.Sin(Time.time * 2.3f));

      // Smooths toward the target over about 0.65 seconds so the gusts change gradually instead of
      // jumping each frame.
      currentWind = Vector2.SmoothDamp(currentWind, windTarget, ref windVelocity, 0.65f);
      CubismPhysics.Wind = currentWind;
    }
    else
    {
      // Wind stops at once, but currentWind keeps its last value, so the next time the wind is
      // turned on it is smoothed from that value.
      CubismPhysics.Wind = Vector2.zero;
      windTarget = Vector2.zero;
    }
  }

  public void ShowLegacyPhysicsHelp()
  {
    // Show info about this
    Debug.Log($"{LOG_TAG} Showing help for legacy physics mode.");
    infoWindow.ShowInfo(L.GetString("legacy_physics_explanation"), null, false, false, -1, "m_inf_b_1");
  }

  public void ShowPhysicsFPSHelp()
  {
    // Show info about this
    Debug.Log($"{LOG_TAG} Showing help for physics FPS settings.");
    infoWindow.ShowInfo(L.GetString("physics_fps_explanation"), null, false, false, -1, "m_inf_b_1");
  }
}
