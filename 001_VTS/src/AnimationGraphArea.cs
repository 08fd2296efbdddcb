/*
 * Plots one recorded Cubism parameter time series in three ways: as a fitted Bezier line, as a raw
 * line interpolated between the recorded keys, and as dots at the curve endpoints. It moves a
 * normalized 0..1 playhead along that series, and each frame it writes the value sampled there for
 * each included parameter to the model. Each Update first waits until the fitter's thread data
 * returns a spline for the shown series. Then it advances playback, eases toward any clicked
 * position, refreshes the labels, recomputes the graph points and pushes overrides. Pointer events
 * set an easing target and pause playback. SetData, WidthChanged and SetShown raise a flag that
 * lets the next frame's points replace the line renderers' arrays.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Gui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using VTS;

public class AnimationGraphArea : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler
{
/// <summary>
/// SmoothDamp smooth time, in seconds, used when easing progressCurrent toward a clicked position.
/// </summary>
private const float GRAPH_SLIDER_SMOOTHING_TIME = 0.067f;
private string currentParameterID = string.Empty;
/// <summary>
/// False while a click or SetTime move is pending; fadeClickPosition sets it back to true once
/// progressCurrent is within 0.0001 of the target.
/// </summary>
private bool graphDoneFading = true;
/// <summary>
/// Duration the playback step divides by, so progress grows by deltaTime*speed/maxTime each frame;
/// set by setGraphText.
/// </summary>
private float maxTime = 30f;
private float animationSpeed = 1f;
/// <summary>
/// Last point lists handed to the three line renderers, kept so doGraphUpdateIfRequired can skip
/// reassigning unchanged arrays.
/// </summary>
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

/// <summary>
/// Normalized 0..1 target of the click easing; progressCurrent is what the graph, labels, play
/// button and model sampling read, and progressVelocity is SmoothDamp's velocity state.
/// </summary>
private float progressTarget;

private float progressCurrent;

private float progressVelocity;

private float minTime;

private float minVal;

private float maxVal;

/// <summary>
/// Set by SetData, WidthChanged and SetShown; while false, the points computed each frame are
/// dropped instead of assigned.
/// </summary>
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
// Nothing moves or draws until a series has been set and the area is shown.
if (!(currentData == null) && active)
{
// When no spline is ready the whole frame returns early, so playback, labels and model overrides
// stall until fitting has produced one.
var splineData = fitter.GetFitterThreadData().RequestSpline(currentData);
if (splineData != null)
{
currentData.curve = splineData;
}
else
{
return;
}
// Advancing and easing run first so the indicator, graph, model overrides and play button all use
// the same progressCurrent this frame.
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
// Once within 0.0001 of the target the fade is marked finished and progressCurrent stays where
// SmoothDamp left it, without snapping.
if (!graphDoneFading && !MathExtensions.FloatEquals(progressTarget, progressCurrent, 0.0001f))
{
progressCurrent = Mathf.SmoothDamp(progressCurrent, progressTarget, ref progressVelocity, GRAPH_SLIDER_SMOOTHING_TIME);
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
// Speed is negative when the lower half of the speed slider is used, which runs progress
// backwards.
float elapsedSeconds = Time.deltaTime * (animationSpeed * 1f);
progressCurrent += elapsedSeconds / maxTime;
progressTarget = progressCurrent;
// Playback loops by carrying the overshoot: with maxTime 30 and progress 0.99, 0.6 s at speed 1
// adds 0.02, giving 1.01, which wraps to 0.01.
if (progressTarget > 1f)
{
float overshootPastEnd = Mathf.Clamp01(progressTarget - 1f);
progressCurrent = overshootPastEnd;
progressTarget = overshootPastEnd;
}
// Running backwards past 0 wraps to the end, e.g. −0.01 becomes 0.99; Clamp01 limits any wrap to
// one full length.
if (progressTarget < 0f)
{
float overshootBeforeStart = Mathf.Clamp01(Mathf.Abs(progressTarget));
progressCurrent = 1f - overshootBeforeStart;
progressTarget = 1f - overshootBeforeStart;
}
}
}

private void updateGraph()
{
// Points are centred on the holder, so x and y span from minus half to plus half of the
// pixel-adjusted rect.
var rect = RectTransformUtility.PixelAdjustRect(AnimationGraphHolder, AnimationGraphCanvas);
float graphWidth = rect.xMax - rect.xMin;
float graphHeight = rect.yMax - rect.yMin;
float halfGraphWidth = graphWidth / 2f;
float halfGraphHeight = graphHeight / 2f;
var fittedPoints = new List<Vector2>();
var rawPoints = new List<Vector2>();
var curveEndPoints = new List<Vector2>();
// 257 samples per line, indices 0 through 256 inclusive.
int sampleSteps = 256;
bool valueLabelSet = false;
int rawKeyIndex = 0;
for (int i = 0; i <= sampleSteps; i++)
{
float sampleProgress = (float)i / (float)sampleSteps;
// A fitted point's x comes from where the sample falls between the curve's minimum and maximum x,
// not from sampleProgress.
var fittedSample = currentData.Sample(CubismParamTimeSeries.CubismParamTimeSeriesSamplerType.Bezier, sampleProgress);
float fittedXNormalized = Mathf.InverseLerp(currentData.curve.GetCurveMinimumX(), currentData.curve.GetCurveMaximumX(), fittedSample.x);
float fittedYNormalized = MathExtensions.ClampBetween(Mathf.InverseLerp(minVal, maxVal, fittedSample.y), minVal, maxVal);
float fittedPointX = fittedXNormalized * graphWidth - halfGraphWidth;
float fittedPointY = fittedYNormalized * graphHeight - halfGraphHeight;
fittedPoints.Add(new Vector2(fittedPointX, fittedPointY));
// The value label shows the fitted value, clamped to minVal..maxVal, at the first sample right of
// the playhead; at progress 1 no sample qualifies and the label keeps its old text.
if (fittedXNormalized > progressCurrent && !valueLabelSet)
{
valueLabelSet = true;
currentValueSliderText.text = MathExtensions.ClampBetween(fittedSample.y, minVal, maxVal).ToString("0.00");
}
// Raw curve: linear interpolation between recorded keys at this sample's time. rawKeyIndex only moves
// forward because sample times rise, so the scan over timestamps stays linear overall.
float sampleTime = sampleProgress * currentData.GetLengthSeconds();
// Needs at least one recorded value. If the sample time lies past every timestamp the loop ends
// without breaking, and rawValue is the last key's value.
float rawValue = currentData.values[rawKeyIndex];
for (int j = rawKeyIndex; j < currentData.timestamps.Count; j++)
{
if (currentData.timestamps[j] <= sampleTime)
{
rawValue = currentData.values[j];
continue;
}
// A sample before the first timestamp (j is 0) keeps key 0's value without interpolating.
if (j >= 1)
{
float previousKeyTime = currentData.timestamps[j - 1];
float keyTime = currentData.timestamps[j];
float keyValue = currentData.values[j];
float keyWeight = Mathf.InverseLerp(previousKeyTime, keyTime, sampleTime);
float previousKeyWeight = 1f - keyWeight;
rawValue = currentData.values[j - 1] * previousKeyWeight + keyValue * keyWeight;
}
// The next sample resumes at this key, whose predecessor is still in reach for interpolation.
rawKeyIndex = j;
break;
}
float rawYNormalized = Mathf.InverseLerp(minVal, maxVal, rawValue);
// Raw points take x straight from sampleProgress, spanning the full width whatever the curve's x
// range.
float rawPointX = sampleProgress * graphWidth - halfGraphWidth;
float rawPointY = rawYNormalized * graphHeight - halfGraphHeight;
rawPoints.Add(new Vector2(rawPointX, rawPointY));
}
var allCurveEndpoints = currentData.curve.GetAllCurveEndpoints();
int count = allCurveEndpoints.Count;
float curveMinimumX = currentData.curve.GetCurveMinimumX();
float curveMaximumX = currentData.curve.GetCurveMaximumX();
int maxEndpointDots = 100;
// More than 101 endpoints are reduced to the first and last; with none, two origin points are used
// so the dot renderer still receives data.
if (count > maxEndpointDots + 1)
{
var firstEndpoint = allCurveEndpoints[0];
var lastEndpoint = allCurveEndpoints[allCurveEndpoints.Count - 1];
allCurveEndpoints.Clear();
allCurveEndpoints.Add(firstEndpoint);
allCurveEndpoints.Add(lastEndpoint);
}
else if (count <= 0)
{
allCurveEndpoints.Add(new Vector2(0f, 0f));
allCurveEndpoints.Add(new Vector2(0f, 0f));
}
foreach (var curveEndpoint in allCurveEndpoints)
{
var dotPoint = curveEndpoint;
float endpointXNormalized = Mathf.InverseLerp(curveMinimumX, curveMaximumX, dotPoint.x);
float endpointYNormalized = MathExtensions.ClampBetween(Mathf.InverseLerp(minVal, maxVal, dotPoint.y), minVal, maxVal);
dotPoint = new Vector2(endpointXNormalized * graphWidth - halfGraphWidth, endpointYNormalized * graphHeight - halfGraphHeight);
curveEndPoints.Add(dotPoint);
// Each endpoint becomes two points 0.3 units apart vertically, drawing a short tick.
curveEndPoints.Add(new Vector2(dotPoint.x, dotPoint.y + 0.3f));
}
setMetaDataOfCurveOnUI();
// Points are rebuilt every frame but only written to the renderers while the update flag is set.
doGraphUpdateIfRequired(fittedPoints, rawPoints, curveEndPoints);
}

private void setMetaDataOfCurveOnUI()
{
graphText_metaData_1.text = $"{L.GetString("smoothing")}: {currentData.GetSmoothingFactor():0.000}";
graphText_metaData_2.text = $"{L.GetString("curves_ui")}: {currentData.GetCurveCount()}";
}

private void doGraphUpdateIfRequired(List<Vector2> newPoints, List<Vector2> newRawPoints, List<Vector2> newCurveEndPoints)
{
if (!graphDataUpdateRequiredNextFrame)
{
return;
}
// SequenceEqual compares element by element, so an identical result leaves the renderer's array
// untouched.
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
// Cleared even when nothing differed, so later changes need another SetData, WidthChanged or
// SetShown to appear.
graphDataUpdateRequiredNextFrame = false;
}

private void sampleAllCurvesAndSetValuesInModel()
{
// Overrides are rebuilt from scratch every frame.
ParamOverrides.ClearOverrides();
ParamOverrides.SetActive(true);
CubismParamTimeSeriesStore store = currentData.store;
var fitterThreadData = fitter.GetFitterThreadData();
foreach (var parameter in store.parameters)
{
// A parameter whose spline is not ready yet adds no override this frame.
var splineData = fitterThreadData.RequestSpline(parameter);
if (splineData != null)
{
parameter.curve = splineData;
// Solo mode lets through only the parameter whose paramName matches the displayed name; in either
// mode the parameter must be marked included.
if ((!soloModeOn || (soloModeOn && parameter.paramName.Equals(currentParameterID))) && parameter.included)
{
float sampledValue = parameter.SampleAtXPosition(progressCurrent);
ParamOverrides.AddOverride(parameter.param, sampledValue);
}
}
}
}

public void AnimationSpeedSliderDragged(string sliderName, int sliderRawValue, float sliderPercent)
{
sliderPercent = Mathf.Clamp01(sliderPercent);
bool isUpperHalf = sliderPercent >= 0.5f;
float minSpeed = 0.03f;
float maxSpeed = 1f;
// The upper half maps 0.5..1 to 0.03..1 and the lower half maps 0.5..0 to −0.03..−1 (backwards).
// For example, 0.75 gives 0.515 and 0.25 gives −0.515, and exactly 0.5 gives 0.03, so speed is
// never zero.
animationSpeed = (isUpperHalf ? MathExtensions.MapAndClamp(sliderPercent, 0.5f, 1f, minSpeed, maxSpeed) : MathExtensions.MapAndClamp(sliderPercent, 0.5f, 0f, 0f - minSpeed, 0f - maxSpeed));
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

/// <summary>
/// Each click or drag step scrubs: the pointer's 0..1 x position on the graph image becomes the
/// easing target, and playback stops.
/// </summary>
private void clickOrDragEventOnGraph(PointerEventData eventData)
{
if (eventData == null)
{
return;
}
// Reads Input.mousePosition rather than the event data's position.
Vector2 mousePosition = Input.mousePosition;
ImageClickPositionHelper.GetPositionOnImage01(AnimationGraphImage, mousePosition, out var localPos);
graphDoneFading = false;
progressTarget = MathExtensions.ClampBetween(localPos.x, 0f, 1f);
PlayButton.SetPlaying(false);
}

/// <summary>
/// Window and speed-slider drag flags only feed Dragging().
/// </summary>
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
// The shown seconds scale the position by maxTime − minTime.
float currentSeconds = normalizedPosition * (maxTime - minTime);
currentTimeSliderText.text = $"{currentSeconds:0.00}s";
float startLabelOffset = 0.034f;
float endLabelOffset = 0.028f;
float edgeMargin = 0.09f;
float fadeWidth = 0.05f;
// The label is fully opaque from 0.056 to 0.938 and fades out over 0.05 beyond each end (0.006 and
// 0.988); at 0.963, for instance, alpha is 0.5.
float fullyVisibleFrom = 0f + edgeMargin - startLabelOffset;
float fullyVisibleTo = 1f - edgeMargin + endLabelOffset;
float invisibleBelow = fullyVisibleFrom - fadeWidth;
float invisibleAbove = fullyVisibleTo + fadeWidth;
if (normalizedPosition <= fullyVisibleTo && normalizedPosition >= fullyVisibleFrom)
{
StringHelper.SetTextAlpha(currentTimeSliderText, 1f);
}
else if (normalizedPosition >= fullyVisibleTo)
{
StringHelper.SetTextAlpha(currentTimeSliderText, MathExtensions.MapAndClamp(normalizedPosition, fullyVisibleTo, invisibleAbove, 1f, 0f));
}
else if (normalizedPosition <= fullyVisibleFrom)
{
StringHelper.SetTextAlpha(currentTimeSliderText, MathExtensions.MapAndClamp(normalizedPosition, invisibleBelow, fullyVisibleFrom, 0f, 1f));
}
}

private void setGraphText(string paramName, float min, float max, float minGraphTime, float maxGraphTime)
{
minTime = minGraphTime;
maxTime = maxGraphTime;
minVal = min;
maxVal = max;
float midValue = ((max == min) ? max : ((max + min) / 2f));
graphText_top.text = max.ToString("0.##");
graphText_bottom.text = min.ToString("0.##");
graphText_mid.text = midValue.ToString("0.##");
graphText_startTime.text = minGraphTime.ToString("0.##") + "s";
graphText_endTime.text = maxGraphTime.ToString("0.##") + "s";
// A null, empty or whitespace name becomes a single space, which is also the id that solo mode
// matches against.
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
// Whether physics parameters are overridden follows the config flag read at the time data is set.
bool savePhysicsParams = ConfigManager.GetBool(ConfigManager.C_SAVE_PHYSICS_PARAMS_WHEN_RECORDING_LIVE2D, false);
ParamOverrides.SetPhysicsOverrideActive(savePhysicsParams);
}

public void SetTime(float currentTimeNormalized)
{
currentTimeNormalized = Mathf.Clamp01(currentTimeNormalized);
progressCurrent = currentTimeNormalized;
progressTarget = currentTimeNormalized;
setAnimationPositionOnUI(currentTimeNormalized);
// Progress and target are equal, so the next fadeClickPosition only marks the fade finished;
// playback is paused.
graphDoneFading = false;
PlayButton.SetPlaying(false);
}

public void ResetAnimationSpeed()
{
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

/// <summary>
/// Runs for both show and hide: overrides are cleared and deactivated either way. Update
/// reactivates them via sampleAllCurvesAndSetValuesInModel once shown, while the physics override
/// stays off until the next SetData.
/// </summary>
public void SetShown(bool show)
{
active = show;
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

/// <summary>
/// True while the graph, the speed slider or the window is being dragged.
/// </summary>
public bool Dragging()
{
if (!draggingGraph && !draggingSpeed)
{
return draggingWindow;
}
return true;
}
}
