/*
 * Shows or hides the animation graph window and forwards data, time, speed and solo calls to its
 * AnimationGraphArea. While visible, each frame sizes the window from the canvas width left beside
 * the multi-selection window. It tells the graph area to redraw only when the whole-pixel width
 * changes.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class AnimationPreviewWindow : MonoBehaviour
{
private float currentCanvasWidth = -1f;

private int savedWidth = int.MinValue;
public RectTransform MainTransform;

public GameObject AnimationGraphWindow;

public GameObject AnimationGraphWindowShadow;

public RectTransform FrontCanvas;

public AnimationGraphArea GraphArea;

public RectTransform MultiSelectionWindowTransform;

private bool windowVisible;

private void Start()
{
currentCanvasWidth = -1f;
}

private void Update()
{
if (windowVisible)
{
setWindowWidth();
}
}

public void Show(bool show)
{
windowVisible = show;
AnimationGraphWindow.SetActive(show);
AnimationGraphWindowShadow.SetActive(show);
GraphArea.SetShown(show);
}

public bool IsShown()
{
return windowVisible;
}

/// <summary>
/// Adjusts graph window width according to canvas width
/// </summary>
[MethodImpl(MethodImplOptions.AggressiveInlining)]
private void setWindowWidth()
{
float canvasWidth = FrontCanvas.rect.width;
// Recomputes only when the canvas width changes; the −1 start value forces the first pass.
if (canvasWidth != currentCanvasWidth)
{
currentCanvasWidth = canvasWidth;
float selectionWindowWidth = MultiSelectionWindowTransform.rect.width;
float availableWidth = canvasWidth - selectionWindowWidth;
float graphWidth;
int widthMargin = 500;
int maxAvailableWidth = 3200;
int minAvailableWidth = 2000;
if (availableWidth > maxAvailableWidth)
{
graphWidth = maxAvailableWidth - widthMargin;
}
else if (availableWidth < minAvailableWidth)
{
graphWidth = minAvailableWidth - widthMargin;
}
else
{
graphWidth = availableWidth - widthMargin;
}
// Places the window left of the parent's left edge, with its right side at −60.
MainTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, -60f - graphWidth, graphWidth);
int wholeGraphWidth = (int)graphWidth;
// The int.MinValue start value makes the first computed width trigger a redraw.
if (wholeGraphWidth != savedWidth)
{
savedWidth = wholeGraphWidth;
GraphArea.WidthChanged();
}
}
}

public void SetData(CubismParamTimeSeries data)
{
GraphArea.SetData(data);
}

public void Initialize(string paramName, float min, float max, float minGraphTime, float maxGraphTime)
{
GraphArea.Initialize(paramName, min, max, minGraphTime, maxGraphTime);
}

public void SetTime(float currentTimeNormalized)
{
GraphArea.SetTime(currentTimeNormalized);
}

public void ResetAnimationSpeed()
{
GraphArea.ResetAnimationSpeed();
}

public void ResetSoloToggle()
{
GraphArea.ResetSoloToggle();
}

public bool Dragging()
{
// A hidden window never reports dragging.
if (!windowVisible)
{
return false;
}
return GraphArea.Dragging();
}
}
