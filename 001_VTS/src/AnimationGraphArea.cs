using System.Collections.Generic;
using System.Linq;
using Lean.Gui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using VTS;

/// <summary>
/// Graph panel that draws the fitted and raw curves of one parameter, drives playback or
/// click-to-scrub, and writes sampled values of every parameter in the store to the model each
/// frame while shown.
/// </summary>
public class AnimationGraphArea : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler
{
private const float GRAPH_SLIDER_SMOOTHING_TIME = 0.067f;
private string currentParameterID = string.Empty;
private bool graphDoneFading = true;
private float maxTime = 30f;
private float animationSpeed = 1f;
private List<Vector2> newPoints_current = new List<Vector2>();
private List<Vector2> newRawPoints_current = new List<Vector2>();
private List<Vector2> newCurveEndPoints_current = new List<Vector2>();
public AnimationWindowLive2DParameterOverride ParamOverrides;

public UILineRenderer AnimationLines;

public UILineRenderer AnimationLinesRaw;

public UILineRenderer AnimationLinesCurveEndDots;

public RectTransform AnimationGraphHolder;

public Canvas AnimationGraphCanvas;

public Image AnimationGraphImage;

public Animator AnimationGraphPositionIndicatorAnimator;

public TMPro.TextMeshProUGUI currentValueSliderText;

public AnimationPlayButton PlayButton;

public TMPro.TextMeshProUGUI currentTimeSliderText;

public TMPro.TextMeshProUGUI graphText_top;

public TMPro.TextMeshProUGUI graphText_mid;

public TMPro.TextMeshProUGUI graphText_bottom;

public TMPro.TextMeshProUGUI graphText_startTime;

public TMPro.TextMeshProUGUI graphText_endTime;

public TMPro.TextMeshProUGUI graphText_paramName;

public TMPro.TextMeshProUGUI graphText_metaData_1;

public TMPro.TextMeshProUGUI graphText_metaData_2;

public GenericSlider speedSlider;

public TMPro.TextMeshProUGUI graphText_animationSpeedSlider;

public LeanToggle soloToggle;

public BezierFitter fitter;

private CubismParamTimeSeries currentData;

private float progressTarget;

private float progressCurrent;

private float progressVelocity;

private float minTime;

private float minVal;

private float maxVal;

private bool graphDataUpdateRequiredNextFrame;

private bool soloModeOn;

private bool active;

private bool draggingGraph;

private bool draggingSpeed;

private bool draggingWindow;

private void Awake()
{
speedSlider.Initialize("Anim_Speed_Slider", "", false, false);
}

private void Start()
{
Initialize("<ERROR-NO-NAME-SET>", 0f, 30f, 0f, 40f);
SetTime(0f);
ResetAnimationSpeed();
}

private void Update()
{
if (!(currentData == null) && active)
{
// Until the fitter has a spline for this series the frame is skipped entirely, so the graph,
// position and model overrides stay as they were.
var splineData = fitter.GetFitterThreadData().RequestSpline(currentData);
if (splineData != null)
{
currentData.curve = splineData;
}
else
{
return;
}
playButtonProgressTime();
fadeClickPosition();
setAnimationPositionOnUI(progressCurrent);
updateGraph();
sampleAllCurvesAndSetValuesInModel();
PlayButton.SetProgress(progressCurrent);
}
}

private void fadeClickPosition()
{
// Eases progressCurrent toward the clicked position over about 0.067 s; once within 0.0001 the
// fade is marked done and playback owns progressCurrent again.
if (!graphDoneFading && !MathExtensions.FloatEquals(progressTarget, progressCurrent, 0.0001f))
{
progressCurrent = Mathf.SmoothDamp(progressCurrent, progressTarget, ref progressVelocity, 0.067f);
}
else
{
graphDoneFading = true;
}
}

private void playButtonProgressTime()
{
if (PlayButton.IsPlaying())
{
float num = Time.deltaTime * (animationSpeed * 1f);
// Progress is normalized, so seconds are divided by maxTime; at speed 1 and maxTime 30, one second
// advances 1/30.
progressCurrent += num / maxTime;
progressTarget = progressCurrent;
_ = animationSpeed;
// Wraps past the end back to the start, keeping the overshoot; a negative speed wraps from the
// start to the end the same way.
if (progressTarget > 1f)
{
float value = Mathf.Clamp01(progressTarget - 1f);
progressCurrent = value;
progressTarget = value;
}
if (progressTarget < 0f)
{
float value2 = Mathf.Clamp01(Mathf.Abs(progressTarget));
progressCurrent = 1f - value2;
progressTarget = 1f - value2;
}
}
}

private void updateGraph()
{
var rect = RectTransformUtility.PixelAdjustRect(AnimationGraphHolder, AnimationGraphCanvas);
float num = rect.xMax - rect.xMin;
float num2 = rect.yMax - rect.yMin;
float num3 = num / 2f;
float num4 = num2 / 2f;
var colorGlobalSpace = new List<Vector2>();
var colorGlobalSpace2 = new List<Vector2>();
var colorGlobalSpace3 = new List<Vector2>();
// The fitted curve is drawn from 257 samples (0..256 inclusive), so both ends of the curve are
// included.
int num6 = 256;
bool value = false;
int value2 = 0;
for (int i = 0; i <= num6; i++)
{
float num7 = (float)i / (float)num6;
var vector = currentData.Sample(CubismParamTimeSeries.CubismParamTimeSeriesSamplerType.Bezier, num7);
float num8 = Mathf.InverseLerp(currentData.curve.GetCurveMinimumX(), currentData.curve.GetCurveMaximumX(), vector.x);
// Clamped to minVal..maxVal rather than 0..1; if minVal is above 0 or maxVal below 1, points can
// still leave the graph height.
float t = MathExtensions.ClampBetween(Mathf.InverseLerp(minVal, maxVal, vector.y), minVal, maxVal);
float num9 = num8 * num - num3;
float num10 = t * num2 - num4;
colorGlobalSpace.Add(new Vector2(num9, num10));
// The value label shows the first fitted sample lying past the playhead, so it reads slightly
// ahead of the exact position.
if (num8 > progressCurrent && !value)
{
value = true;
currentValueSliderText.text = MathExtensions.ClampBetween(vector.y, minVal, maxVal).ToString("0.00");
}
// Raw curve: linear interpolation between recorded keys at this sample's time. value2 only moves
// forward because sample times rise, so the scan over timestamps stays linear overall.
float num11 = num7 * currentData.GetLengthSeconds();
float num12 = currentData.values[value2];
for (int j = value2; j < currentData.timestamps.Count; j++)
{
if (currentData.timestamps[j] <= num11)
{
num12 = currentData.values[j];
continue;
}
// Before the first key (j == 0) the first recorded value is held instead of interpolating.
if (j >= 1)
{
float num13 = currentData.timestamps[j - 1];
float num14 = currentData.timestamps[j];
float num15 = currentData.values[j];
float num16 = Mathf.InverseLerp(num13, num14, num11);
float num17 = 1f - num16;
num12 = currentData.values[j - 1] * num17 + num15 * num16;
}
value2 = j;
break;
}
float num18 = Mathf.InverseLerp(minVal, maxVal, num12);
float num19 = num7 * num - num3;
float num20 = num18 * num2 - num4;
colorGlobalSpace2.Add(new Vector2(num19, num20));
}
var allCurveEndpoints = currentData.curve.GetAllCurveEndpoints();
int count = allCurveEndpoints.Count;
float curveMinimumX = currentData.curve.GetCurveMinimumX();
float curveMaximumX = currentData.curve.GetCurveMaximumX();
int num21 = 100;
// With more than 101 segment endpoints only the first and last dots are drawn, to keep the dot
// renderer small.
if (count > num21 + 1)
{
var item = allCurveEndpoints[0];
var item2 = allCurveEndpoints[allCurveEndpoints.Count - 1];
allCurveEndpoints.Clear();
allCurveEndpoints.Add(item);
allCurveEndpoints.Add(item2);
}
else if (count <= 0)
{
// An empty endpoint list gets two points at the origin so the dot renderer never receives an empty
// array.
allCurveEndpoints.Add(new Vector2(0f, 0f));
allCurveEndpoints.Add(new Vector2(0f, 0f));
}
foreach (var allCurveEndpoint in allCurveEndpoints)
{
var vector2 = allCurveEndpoint;
float num22 = Mathf.InverseLerp(curveMinimumX, curveMaximumX, vector2.x);
float t2 = MathExtensions.ClampBetween(Mathf.InverseLerp(minVal, maxVal, vector2.y), minVal, maxVal);
vector2 = new Vector2(num22 * num - num3, t2 * num2 - num4);
colorGlobalSpace3.Add(vector2);
// Each dot is a 0.3-unit vertical segment; the line renderer draws them as pairs of points.
colorGlobalSpace3.Add(new Vector2(vector2.x, vector2.y + 0.3f));
}
setMetaDataOfCurveOnUI();
doGraphUpdateIfRequired(colorGlobalSpace, colorGlobalSpace2, colorGlobalSpace3);
}

private void setMetaDataOfCurveOnUI()
{
graphText_metaData_1.text = $"{L.GetString("smoothing")}: {currentData.GetSmoothingFactor():0.000}";
graphText_metaData_2.text = $"{L.GetString("curves_ui")}: {currentData.GetCurveCount()}";
}

private void doGraphUpdateIfRequired(List<Vector2> newPoints, List<Vector2> newRawPoints, List<Vector2> newCurveEndPoints)
{
// Line renderers are only rebuilt after SetData, a width change or SetShown, and only for lists
// that actually differ.
if (!graphDataUpdateRequiredNextFrame)
{
return;
}
if (!newPoints.SequenceEqual(newPoints_current))
{
newPoints_current = newPoints;
AnimationLines.Points = newPoints.ToArray();
}
if (!newRawPoints.SequenceEqual(newRawPoints_current))
{
newRawPoints_current = newRawPoints;
AnimationLinesRaw.Points = newRawPoints.ToArray();
}
if (!newCurveEndPoints.SequenceEqual(newCurveEndPoints_current))
{
newCurveEndPoints_current = newCurveEndPoints;
AnimationLinesCurveEndDots.Points = newCurveEndPoints.ToArray();
}
graphDataUpdateRequiredNextFrame = false;
}

private void sampleAllCurvesAndSetValuesInModel()
{
// Overrides are rebuilt from scratch each frame; parameters whose spline is not ready yet are left
// without an override this frame.
ParamOverrides.ClearOverrides();
ParamOverrides.SetActive(true);
CubismParamTimeSeriesStore store = currentData.store;
var fitterThreadData = fitter.GetFitterThreadData();
foreach (var parameter in store.parameters)
{
var splineData = fitterThreadData.RequestSpline(parameter);
if (splineData != null)
{
parameter.curve = splineData;
// In solo mode only the parameter whose name matches the graphed one is applied; excluded
// parameters never are.
if ((!soloModeOn || (soloModeOn && parameter.paramName.Equals(currentParameterID))) && parameter.included)
{
float num = parameter.SampleAtXPosition(progressCurrent);
ParamOverrides.AddOverride(parameter.param, num);
}
}
}
}

public void AnimationSpeedSliderDragged(string sliderName, int sliderRawValue, float sliderPercent)
{
sliderPercent = Mathf.Clamp01(sliderPercent);
// The slider's lower half maps to negative speed: 0.5→±0.03 and the ends map to ±1, so 0 gives -1
// and 1 gives 1. Playback never fully stops.
bool num = sliderPercent >= 0.5f;
float num2 = 0.03f;
float num3 = 1f;
animationSpeed = (num ? MathExtensions.MapAndClamp(sliderPercent, 0.5f, 1f, num2, num3) : MathExtensions.MapAndClamp(sliderPercent, 0.5f, 0f, 0f - num2, 0f - num3));
graphText_animationSpeedSlider.text = $"{animationSpeed:0.00}";
}

public void SoloSwitchToggled(bool toggleState)
{
soloModeOn = toggleState;
}

public void OnBeginDrag(PointerEventData eventData)
{
clickOrDragEventOnGraph(eventData);
draggingGraph = true;
}

public void OnEndDrag(PointerEventData eventData)
{
clickOrDragEventOnGraph(eventData);
draggingGraph = false;
}

public void OnDrag(PointerEventData eventData)
{
clickOrDragEventOnGraph(eventData);
}

public void OnPointerDown(PointerEventData eventData)
{
clickOrDragEventOnGraph(eventData);
}

private void clickOrDragEventOnGraph(PointerEventData eventData)
{
// Position comes from Input.mousePosition rather than eventData; any click or drag stops playback
// and starts the fade toward it.
if (eventData == null)
{
return;
}
Vector2 mousePosition = Input.mousePosition;
ImageClickPositionHelper.GetPositionOnImage01(AnimationGraphImage, mousePosition, out var localPos);
graphDoneFading = false;
progressTarget = MathExtensions.ClampBetween(localPos.x, 0f, 1f);
PlayButton.SetPlaying(false);
}

public void OnBeginDrag_Outside()
{
draggingWindow = true;
}

public void OnEndDrag_Outside()
{
draggingWindow = false;
}

public void OnBeginDrag_Speed()
{
draggingSpeed = true;
}

public void OnEndDrag_Speed()
{
draggingSpeed = false;
}

private void setAnimationPositionOnUI(float normalizedPosition)
{
normalizedPosition = Mathf.Clamp01(normalizedPosition);
AnimationGraphPositionIndicatorAnimator.SetFloat("Progress", normalizedPosition);
float num = normalizedPosition * (maxTime - minTime);
currentTimeSliderText.text = $"{num:0.00}s";
float num2 = 0.034f;
float num3 = 0.028f;
float num4 = 0.09f;
float num5 = 0.05f;
// Fade bounds: fully visible for positions between 0.056 and 0.938, fading to zero over a further
// 0.05 at each edge (0.006 and 0.988).
float num6 = 0f + num4 - num2;
float num7 = 1f - num4 + num3;
float num8 = num6 - num5;
float num9 = num7 + num5;
if (normalizedPosition <= num7 && normalizedPosition >= num6)
{
StringHelper.SetTextAlpha(currentTimeSliderText, 1f);
}
else if (normalizedPosition >= num7)
{
StringHelper.SetTextAlpha(currentTimeSliderText, MathExtensions.MapAndClamp(normalizedPosition, num7, num9, 1f, 0f));
}
else if (normalizedPosition <= num6)
{
StringHelper.SetTextAlpha(currentTimeSliderText, MathExtensions.MapAndClamp(normalizedPosition, num8, num6, 0f, 1f));
}
}

private void setGraphText(string paramName, float min, float max, float minGraphTime, float maxGraphTime)
{
minTime = minGraphTime;
maxTime = maxGraphTime;
minVal = min;
maxVal = max;
// With max == min the middle label shows that same value.
float num = ((max == min) ? max : ((max + min) / 2f));
graphText_top.text = max.ToString("0.##");
graphText_bottom.text = min.ToString("0.##");
graphText_mid.text = num.ToString("0.##");
graphText_startTime.text = minGraphTime.ToString("0.##") + "s";
graphText_endTime.text = maxGraphTime.ToString("0.##") + "s";
// An empty or whitespace name becomes a single space, so solo mode matches no parameter named
// empty.
currentParameterID = ((paramName == null || StringHelper.IsNullOrEmptyOrWhitespace(paramName)) ? " " : paramName);
graphText_paramName.text = currentParameterID;
}

public void Initialize(string paramName, float min, float max, float minGraphTime, float maxGraphTime)
{
setGraphText(paramName, min, max, minGraphTime, maxGraphTime);
}

public void SetData(CubismParamTimeSeries data)
{
graphDataUpdateRequiredNextFrame = true;
currentData = data;
bool num = ConfigManager.GetBool(ConfigManager.C_SAVE_PHYSICS_PARAMS_WHEN_RECORDING_LIVE2D, false);
ParamOverrides.SetPhysicsOverrideActive(num);
}

public void SetTime(float currentTimeNormalized)
{
currentTimeNormalized = Mathf.Clamp01(currentTimeNormalized);
progressCurrent = currentTimeNormalized;
progressTarget = currentTimeNormalized;
setAnimationPositionOnUI(currentTimeNormalized);
// Even though current and target are equal, clearing the flag lets the next fadeClickPosition mark
// the fade done.
graphDoneFading = false;
PlayButton.SetPlaying(false);
}

public void ResetAnimationSpeed()
{
// Setting the slider to its full range should map to percent 1, i.e. speed 1, via
// AnimationSpeedSliderDragged.
speedSlider.SetValueManual(speedSlider.SliderRange);
}

public void ResetSoloToggle()
{
soloToggle.TurnOff();
soloModeOn = false;
}

public void WidthChanged()
{
graphDataUpdateRequiredNextFrame = true;
}

public void SetShown(bool show)
{
active = show;
// Both showing and hiding clear overrides and switch them off; Update re-enables them once data
// and splines are ready.
ParamOverrides.ClearOverrides();
graphDataUpdateRequiredNextFrame = true;
draggingGraph = false;
draggingSpeed = false;
draggingWindow = false;
ParamOverrides.SetActive(false);
ParamOverrides.SetPhysicsOverrideActive(false);
}

public bool GetShown()
{
return active;
}

public bool Dragging()
{
if (!draggingGraph && !draggingSpeed)
{
return draggingWindow;
}
return true;
}
}
