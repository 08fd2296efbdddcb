/*
 * Unity component that holds a loaded Live2D model's runtime state and lookup tables, and drives
 * its movement and hit testing. Each frame Update advances a breathing wave, and
 * DoModelPositionMovement turns tracked face position into the model's local position and distance
 * scale. That method can first replace the position with eye-tracker or injected data, then
 * smooths it through named filters and blends live and last-known values by FaceLostBlend. Raycast
 * switches the raycast camera and the model's raycastable parts on only for the moment it needs
 * them, and RaycastAtMousePosition builds on it to return the distinct art meshes under the
 * pointer. The item helpers read the model JSON's item settings to tell scene items apart from
 * VNet models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Framework.Raycasting;
using UnityEngine;

public class VTubeStudioModel : MonoBehaviour
{
    public VTubeStudioModelType ModelType;

    /// <summary>
    /// Shown in the Unity inspector as a slider limited to -5..5; GetBaseSize returns it unchanged.
    /// </summary>
    [Range(-5.0f, 5.0f)]
    public float baseSize = 0;
    public int ModelVolume { get; set; } = 90;
    public Transform ModelDistanceScaleTransform { get; set; }
    public Live2DModelAnimator ModelAnimator;
    public Live2D.Cubism.Core.CubismModel Live2DModel { get; set; }
    public bool UsePositionMovement = false;
    public bool UsePhysics = false;
    public bool UseLegacyPhysics = false;

    public Live2DAnimationMixer AnimationMixer;
    public Live2DExpressionMixer ExpressionMixer;
    public ModelParamStateController ParamStateController;
    public ModelParameterDataCompressor ParameterDataCompressor { get; set; }

    public ModelDefinitionJSON ModelJSON { get; set; }
    public CubismModel3Json Live2DModelJson { get; set; }
    public ParameterFolderInfo ParameterNameAndGroupInfo { get; set; }

    public List<MeshRenderer> Renderers { get; set; }
    public Dictionary<string, CubismParameter> NamedParams { get; set; }
    public Dictionary<string, int> IndexedParameters { get; set; }
    public Dictionary<string, int> IndexedArtMeshes { get; set; }
    public Dictionary<string, CubismPart> NamedParts { get; set; }

    public Dictionary<string, OneEuroFilter> SmoothingFilters { get; set; }

    public string ExpressionFolderPath = string.Empty;
    public string AnimationFolderPath = string.Empty;

    public List<string> RepeatParameters { get; set; }

    public CubismEyeBlinkController BlinkController { get; set; }
    public CubismAutoEyeBlinkInput BlinkInput { get; set; }

    /// <summary>
    /// Position used for the FaceLostBlend share of the blend; it is overwritten only while no face
    /// is found, so it keeps its last value while tracking works.
    /// </summary>
    Vector3 lastKnownPositionValues = new(0, 0, 0);

    public Vector3 InitialPosition { get; set; }
    public Vector3 CurrentPosition { get; set; }
    public Vector3Int PositionMovementMultiplier { get; set; }

    public int PhysicsStrength { get; set; }
    public int WindStrength { get; set; }
    public int DraggingPhysicsStrength { get; set; }

    public Camera ModelRaycastCamera;

    public Dictionary<string, Live2DAnimation> Animations { get; set; }
    public Dictionary<string, Live2DExpression> Expressions { get; set; }

    public Dictionary<string, float> LightingMultipliers { get; set; }
    public Dictionary<string, System.Tuple<Color, Color>> ColorMultiplyScreenOverrides { get; set; }
    public Dictionary<string, float> PhysicsMultipliers { get; set; }
    public Dictionary<string, float> WorldSpacePhysicsMultipliers { get; set; }
    public Dictionary<string, float> WindMultipliers { get; set; }

    public List<CubismParameter> PhysicsOutputParameters { get; set; }

    public float FaceLostBlend { get; set; }
    public float BreathState { get; set; } = 0f;

    public int BiggestTextureLength { get; set; } = 0;

    public bool ValidPhysicsFile { get; set; } = false;

    public Live2DItemShift ItemShiftController { get; set; }

    public ArtMeshOrderInfo ArtMeshOrders { get; set; }

    public ModelParameterSoundManager ParamSoundTriggerManager { get; set; }

    public UserCustomizationHelper UserCustomizationHelper { get; set; }

    /// <summary>
    /// Used for determining what about the VTubeStudioModel object is up to date during the current frame.
    /// Some data like node ArtMeshes may not be initialized yet even though the model loaded, so this helps determine when they are.
    /// Once all the flags are true for DataSyncingComplete(), we know the model is 100% fully functional for anything any other code may want to do.
    /// </summary>
    public VNetModelDataSyncFlags VNetSyncFlags { get; set; }

    void Start()
    {
        // Starting at 1 means position movement uses only lastKnownPositionValues until other code
        // lowers the blend toward 0.
        FaceLostBlend = 1f;
        BreathState = 0f;
    }

    void Update()
    {
        // Sine wave rescaled from -1..1 to 0..1, with a period of about 2π / 1.4 ≈ 4.5 seconds.
        BreathState = (1.0f + Mathf.Sin(Time.time * 1.4f)) * 0.5f;
    }

    public void DoModelPositionMovement(Vector3 multiplier, Vector3 values, bool faceFound)
    {
        // Without the scale transform neither position nor size can be applied, so the call does
        // nothing.
        if (ModelDistanceScaleTransform == null)
        {
            return;
        }

        // On Windows the eye tracker's face position replaces the incoming values when it reports
        // a face and is set to overwrite head XYZ; x and y are scaled down, and z is rescaled from
        // a ±510 range toward ±10, clamped to ±100 and offset by 2.3.
        if (UsePositionMovement && PlatformHelper.IsWindows && TobiiEyeTrackerData.FaceFound && TobiiEyeTrackerData.OverwriteNormalPositionHeadXYZ)
        {
            values.x = TobiiEyeTrackerData.FacePosition.x * 0.03f;
            values.y = TobiiEyeTrackerData.FacePosition.y * 0.06f;

            values.z = MathExtensions.ClampBetween(MathExtensions.Map(TobiiEyeTrackerData.FacePosition.z, -510f, 510f, -10f, 10f), -100, 100);
            values.z += 2.3f;
        }

        // This runs after the eye tracker block, so injected facepositionx/y/z values win over
        // both the eye tracker and the incoming values; each GetValue receives the current value.
        if (UsePositionMovement && PlatformHelper.IsDesktop)
        {
            // this overwrites these specific values for hand control with keyboard if it's active
            var data = Executor_InjectParameterDataRequest.GetCurrentTrackingData();
            if (data.TryGetValue("facepositionx", out var FacePositionX))
            {
                values.x = FacePositionX.GetValue(values.x);
            }

            if (data.TryGetValue("facepositiony", out var FacePositionY))
            {
                values.y = FacePositionY.GetValue(values.y);
            }

            if (data.TryGetValue("facepositionz", out var FacePositionZ))
            {
                values.z = FacePositionZ.GetValue(values.z);
            }
        }

        // smooth position values
        values.x = SmoothingFilters["SpecialParameter-FaceX-Position"].Filter(values.x);
        // The dictionary indexer throws if any of the three FaceX/FaceY/FaceZ filter keys is
        // missing, so SmoothingFilters must be filled before this is called.
        values.y = SmoothingFilters["SpecialParameter-FaceY-Position"].Filter(values.y);
        values.z = SmoothingFilters["SpecialParameter-FaceZ-Position"].Filter(values.z);

        //Position
        if (!faceFound)
        {
            lastKnownPositionValues = values;
        }

        // FaceLostBlend weights last-known values and its complement weights live ones: with blend
        // 0.25, values.x 6 and multiplier.x 2, the live part adds 0.75 * 6 * 2 / 6 = 1.5, plus
        // 0.25 of the stored x term.
        var firstValueFraction = (1.0f - FaceLostBlend);
        Vector3 newPosition = CurrentPosition;

        newPosition.x += firstValueFraction * values.x * multiplier.x / 6f + (FaceLostBlend * lastKnownPositionValues.x * multiplier.x / 6f);
        newPosition.y += firstValueFraction * values.y * multiplier.y / 6f + (FaceLostBlend * lastKnownPositionValues.y * multiplier.y / 6f);
        // Only x and y are offset from CurrentPosition; z is copied from CurrentPosition
        // unchanged, and depth is shown through scale instead.
        Live2DModel.transform.localPosition = newPosition;

        //Size

        float zvalues = (firstValueFraction * values.z) + (FaceLostBlend * lastKnownPositionValues.z);

        //How much moving your head closer or further should affect the model size
        float turnFactor = 0.004f;

        //The base/resting scale of your model
        float baseScale = 1;

        //Min Size
        float minSize = 0.1f;

        //Max Size
        float maxSize = 10;

        // Closer heads give larger models: with zvalues -50 and multiplier.z 1, scale is 50 *
        // 0.004 + 1 = 1.2; with zvalues 100 it is 1 - 0.4 = 0.6, and any result is clamped to
        // 0.1..10.
        float scale = (0 - zvalues) * turnFactor; // Negative sign to reverse the scaling direction

        scale = scale * multiplier.z;

        scale += baseScale;

        // Clamp scale within specified range
        scale = MathExtensions.ClampBetween(scale, minSize, maxSize);

        //So resting should be 1
        // Max is 10, minimum is 0.1

        // Apply the clamped scale to the model's scale
        Vector3 newScale = new Vector3(scale, scale, 1f);


        // Only x and y are scaled, so GetCurrentDistanceScale can read x alone.
        ModelDistanceScaleTransform.localScale = newScale;
    }

    /// <summary>
    /// Get the defined base size for a model
    /// </summary>
    /// <returns></returns>
    public float GetBaseSize()
    {
        return baseSize;
    }

    public void SetLive2DParam(CubismParameter param, float value)
    {
        // NaN input is dropped so the parameter keeps its previous value.
        if (float.IsNaN(value))
        {
            return;
        }

        param.BlendToValue(CubismParameterBlendMode.Override, value.ClampBetween(float.MaxValue, float.MinValue));
    }

    public float GetCurrentDistanceScale()
    {
        return ModelDistanceScaleTransform.localScale.x;
    }

    /// <summary>
    /// Returns hits ordered by their MeshRenderer sorting order, lowest first; masked art meshes
    /// are kept only for AllArtMeshes.
    /// </summary>
    public List<CubismRaycastHit> Raycast(Live2DRaycastType raycastType, Vector3? globalPosOverwrite = null)
    {
        // setup hit array
        CubismRaycastHit[] hitResults = new CubismRaycastHit[Live2DModel.Drawables.Length];
        // With no overwrite the ray starts at the mouse; otherwise the world point is turned into
        // a screen point through the raycast camera.
        Vector3 mousePosition = (globalPosOverwrite == null || !globalPosOverwrite.HasValue) ? Input.mousePosition : ModelRaycastCamera.WorldToScreenPoint(globalPosOverwrite!.Value);

        // The camera is activated only around ScreenPointToRay and turned off straight after, so
        // it stays inactive outside this call.
        SetRaycastCameraOn(true);
        var ray = ModelRaycastCamera.ScreenPointToRay(mousePosition);
        SetRaycastCameraOn(false);

        // The raycastable components are likewise enabled only for the Raycast call itself, so the
        // model is not hit-testable at other times.
        SetModelRaycastable(true);
        int hitCount = Live2DModel.GetComponent<CubismRaycaster>().Raycast(ray, hitResults, float.PositiveInfinity);
        SetModelRaycastable(false);

        // post-filter
        bool includeMaskedArtMeshes = (raycastType == Live2DRaycastType.AllArtMeshes);
        bool includeHitBoxArtMeshes = true;

        // The hit array is sized to the drawable count, but only the first hitCount entries are
        // filled, so the rest are cut off before sorting.
        hitResults = hitResults.Take(hitCount).OrderBy(hit => hit.Drawable.GetComponent<MeshRenderer>().sortingOrder)
            .Where(hit =>
            {
                return (includeMaskedArtMeshes || (!includeMaskedArtMeshes && !hit.Drawable.IsMasked))
                       && (includeHitBoxArtMeshes || (!includeHitBoxArtMeshes && !hit.Drawable.name.ToLower().Contains("hitarea")));
            })
            .ToArray();

        return hitResults.ToList();
    }

    private void SetModelRaycastable(bool isRaycastable)
    {
        var renderers = base.gameObject.GetComponentsInChildren<CubismRaycastable>();

        foreach (CubismRaycastable renderer in renderers)
        {
            renderer.enabled = isRaycastable;
        }
    }

    private void SetRaycastCameraOn(bool turnOn)
    {
        ModelRaycastCamera.gameObject.SetActive(turnOn);
        ModelRaycastCamera.enabled = turnOn;
    }

    public bool EntirelyOffScreen()
    {
        if (Renderers == null || Renderers.IsEmpty())
        {
            return true;
        }
        // Renderer.isVisible counts visibility from any camera, so this is true only when no
        // renderer is seen at all; an empty or null list also counts as off screen.
        return Renderers.All(renderer => !renderer.isVisible);
    }

    public List<CubismDrawable> RaycastAtMousePosition(bool uiBlocksClicks)
    {
        List<CubismDrawable> hitArtMeshes = new();
        // A model with no indexed art meshes returns an empty list without raycasting.
        if (IndexedArtMeshes.Count <= 0)
        {
            return hitArtMeshes;
        }

        List<CubismRaycastHit> results = new();
        results = Raycast(Live2DRaycastType.AllArtMeshes).Where(hit => hit.Drawable != null).ToList();

        var _ = Input.mousePosition;

        if (!results.HasItems())
        {
            return hitArtMeshes;
        }

        // don't send hit if hitting over UI, unless not focussed
        if (uiBlocksClicks && TransformController.Instance.CheckIfOnUI().Item2 >= 2)
        {
            return hitArtMeshes;
        }

        foreach (CubismRaycastHit target in results)
        {
            // Adding through AddIfNotContainedAndNotNull skips duplicates, and the list keeps
            // Raycast's sorting-order sequence.
            hitArtMeshes.AddIfNotContainedAndNotNull(target.Drawable);
        }

        return hitArtMeshes;
    }

    public bool IsItem()
    {
        // An item needs complete item info with a scene component and an object in the scene; VNet
        // items are excluded, and IsAnyVNet covers those instead.
        return ModelJSON != null && ModelJSON.ItemSettings != null && ModelJSON.ItemSettings.ItemInfo != null &&
            ModelJSON.ItemSettings.ItemInfo.SceneItemComponent != null && ModelJSON.ItemSettings.ItemInfo.ItemObjectInScene != null &&
            !ModelJSON.ItemSettings.ItemInfo.IsAnyVNet();
    }

    public bool IsAnyVNet()
    {
        return ModelJSON != null && ModelJSON.ItemSettings != null && ModelJSON.ItemSettings.ItemInfo != null &&
            ModelJSON.ItemSettings.ItemInfo.IsAnyVNet();
    }

    public ItemMetadata GetItemInfo()
    {
        // Callers get null for anything IsItem rejects, including VNet models, so the result must
        // be null-checked.
        if (!IsItem())
        {
            return null;
        }
        return ModelJSON.ItemSettings.ItemInfo;
    }
}
