/*
 * Draws the tracker's face landmarks over a canvas on Windows: one dot per landmark, line segments
 * along each face outline, and filled polygons for the closed outlines. Start creates the dots and
 * sizes the line and polygon buffers once from faceLines. Update then takes the latest landmark
 * list from MXTracker each frame and either redraws everything or, when no usable data arrives,
 * moves it all off screen once. Drawing runs only after TrackerStarted and while SetState(true)
 * holds.
 */
using BetterUIPolygon;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MXLandmarkVisualizer : SingletonMonoBehaviour<MXLandmarkVisualizer> {

    //Maxine Landmarks

    public const int MX_LM_EYE_LEFT_TOP_1 = 130;
    public const int MX_LM_EYE_LEFT_TOP_2 = 132;
    public const int MX_LM_EYE_LEFT_TOP_3 = 134;
    public const int MX_LM_EYE_LEFT_BTM_1 = 142;
    public const int MX_LM_EYE_LEFT_BTM_2 = 140;
    public const int MX_LM_EYE_LEFT_BTM_3 = 138;

    public const int MX_LM_EYE_RIGH_TOP_1 = 164;
    public const int MX_LM_EYE_RIGH_TOP_2 = 166;
    public const int MX_LM_EYE_RIGH_TOP_3 = 168;
    public const int MX_LM_EYE_RIGH_BTM_1 = 176;
    public const int MX_LM_EYE_RIGH_BTM_2 = 174;
    public const int MX_LM_EYE_RIGH_BTM_3 = 172;

    public const int MX_LM_MOUTHLIN_TOP_1 = 222;
    public const int MX_LM_MOUTHLIN_TOP_2 = 224;
    public const int MX_LM_MOUTHLIN_TOP_3 = 226;
    public const int MX_LM_MOUTHLIN_BTM_1 = 234;
    public const int MX_LM_MOUTHLIN_BTM_2 = 232;
    public const int MX_LM_MOUTHLIN_BTM_3 = 230;

    public const int MX_LM_MOUTHOUT_TOP_1 = 200;
    public const int MX_LM_MOUTHOUT_TOP_2 = 202;
    public const int MX_LM_MOUTHOUT_TOP_3 = 204;
    public const int MX_LM_MOUTHOUT_BTM_1 = 216;
    public const int MX_LM_MOUTHOUT_BTM_2 = 214;
    public const int MX_LM_MOUTHOUT_BTM_3 = 212;

    public const int MX_LM_MOUTHALL_TOP_1 = 198;
    public const int MX_LM_MOUTHALL_TOP_2 = 200;
    public const int MX_LM_MOUTHALL_TOP_3 = 202;
    public const int MX_LM_MOUTHALL_TOP_4 = 204;
    public const int MX_LM_MOUTHALL_TOP_5 = 206;
    public const int MX_LM_MOUTHALL_BTM_1 = 218;
    public const int MX_LM_MOUTHALL_BTM_2 = 218;
    public const int MX_LM_MOUTHALL_BTM_3 = 214;
    public const int MX_LM_MOUTHALL_BTM_4 = 212;
    public const int MX_LM_MOUTHALL_BTM_5 = 210;

    public const int MX_LM_LEFT_EYE_TOP = MX_LM_EYE_LEFT_TOP_2;
    public const int MX_LM_LEFT_EYE_BTM = MX_LM_EYE_LEFT_BTM_2;
    public const int MX_LM_RIGH_EYE_TOP = MX_LM_EYE_RIGH_TOP_2;
    public const int MX_LM_RIGH_EYE_BTM = MX_LM_EYE_RIGH_BTM_2;

    public const int MX_LM_LEFT_PUPIL_TOP = 144;
    public const int MX_LM_LEFT_PUPIL_BTM = 152;
    public const int MX_LM_RIGH_PUPIL_TOP = 178;
    public const int MX_LM_RIGH_PUPIL_BTM = 186;

    private bool visible = false;
    private MXTracker tracker;
    private RectTransform[] dots = new RectTransform[MXConfig.MX_NUM_LANDMARKS];
    /// <summary>
    /// Canvas-space position of each landmark from the latest frame, shared by the dots, the line
    /// buffer and the fill polygons.
    /// </summary>
    private Vector2[] currentPos = new Vector2[MXConfig.MX_NUM_LANDMARKS];

    private List<int> endLandmarkList = new List<int>() { 32, 54, 63 };

    private List<MXLandmarkFaceLine> faceLines = new List<MXLandmarkFaceLine>();

    /// <summary>
    /// True once everything has been moved off screen, so a run of frames without data clears only
    /// once; drawLandmarksNow sets it back to false.
    /// </summary>
    private bool cleaned = false;

    public RawImage TrackingDotTemplate;
    public UILineRenderer FaceLines;
    public Canvas LandmarkCanvas;
    public RectTransform LandmarkCanvasRectTransform;
    public UIPolygon FaceLineFill;

    /// <summary>
    /// In the editor, a value of zero or more enlarges that landmark's dot while drawing. Setting
    /// it back to -1 leaves the dot scales as they were last set.
    /// </summary>
    [Range(-1, MXConfig.MX_NUM_LANDMARKS)] public int highlightLandmark = -1;

    //Colors
    public Color BrowColor;
    public Color EyeColor_In;
    public Color EyeColor_Out;
    public Color MouthColor_In;
    public Color MouthColor_Out;

    /// <summary>
    /// Set by TrackerStarted and never cleared here; until then Update draws nothing, even when
    /// visible.
    /// </summary>
    bool startedAtLeastOnce = false;

    MediapipeFaceController mediapipeController;

    void Awake() {
        highlightLandmark = -1;
        InitializeSingleton(this);
    }

    void Start() {
        if (!PlatformHelper.IsDesktop) {
            LandmarkCanvas.transform.parent.gameObject.SetActive(false);
            return;
        }

        mediapipeController = MediapipeFaceController.Instance();

        if (PlatformHelper.IsWindows) {
            tracker = MXTracker.Instance();

            for (int i = 0; i < MXConfig.MX_NUM_LANDMARKS; ++i) {
                // Each clone copies the template's active state, so the template is hidden only
                // after all of the clones exist.
                RawImage go = Instantiate(TrackingDotTemplate, TrackingDotTemplate.transform.parent);
                dots[i] = go.rectTransform;
            }

            TrackingDotTemplate.gameObject.SetActive(false);

            // Start and End are inclusive landmark indices. The line and fill buffers below are
            // sized from this list, so adding or changing an entry resizes them.
            faceLines.Add(new MXLandmarkFaceLine("chin", 0, 32, false, null));
            faceLines.Add(new MXLandmarkFaceLine("brow_left", 33, 41, true, BrowColor));
            faceLines.Add(new MXLandmarkFaceLine("brow_right", 42, 50, true, BrowColor));
            faceLines.Add(new MXLandmarkFaceLine("nose_ridge", 51, 54, false, null));
            faceLines.Add(new MXLandmarkFaceLine("nose_base", 55, 63, false, null));
            faceLines.Add(new MXLandmarkFaceLine("eye_left", 64, 71, true, EyeColor_Out));
            faceLines.Add(new MXLandmarkFaceLine("iris_left", 72, 79, true, EyeColor_In));
            faceLines.Add(new MXLandmarkFaceLine("eye_right", 81, 88, true, EyeColor_Out));
            faceLines.Add(new MXLandmarkFaceLine("iris_right", 89, 96, true, EyeColor_In));
            faceLines.Add(new MXLandmarkFaceLine("mouth_outer", 98, 109, true, MouthColor_Out));
            faceLines.Add(new MXLandmarkFaceLine("mouth_inner", 110, 117, true, MouthColor_In));
            faceLines.Add(new MXLandmarkFaceLine("cheek_left", 118, 121, false, null));
            faceLines.Add(new MXLandmarkFaceLine("cheek_right", 122, 125, false, null));

            // With the lines above this sums to 119 segments. Eight lines fill: both brows, both
            // eyes, both irises, and the outer and inner mouth.
            int pointCount = 0;
            int countFill = 0;
            foreach (var line in faceLines) {
                pointCount += line.LineCount;
                if (line.Fill) countFill++;
            }

            // Holds two entries per segment, a start and an end. drawLandmarksNow writes exactly 2
            // × LineCount points per line in list order, so the totals match.
            FaceLines.Points = new Vector2[pointCount * 2];
            FaceLineFill.PathList = new UIPolygon.Polygon[countFill];

            int currentFillID = 0;
            // PolygonID records each filling line's slot in PathList so drawLandmarksNow can find
            // its polygon; each polygon gets one vertex per segment.
            foreach (var line in faceLines.Where(line => line.Fill)) {
                FaceLineFill.PathList[currentFillID] = new UIPolygon.Polygon();
                FaceLineFill.PathList[currentFillID].Points = new Vector2[line.LineCount];
                FaceLineFill.PathList[currentFillID].Color = line.FillColor;
                line.PolygonID = currentFillID;

                currentFillID++;
            }
        }



    }


    public void Update() {
        if (!PlatformHelper.IsDesktop) return;

        if (PlatformHelper.IsWindows) {
            if (visible && startedAtLeastOnce) {
                List<float> outLandmarks = tracker.GetLandmarks();

                // Needs a full frame, an x and a y for each of the 126 landmarks (252 floats). A
                // null list or one of any other length clears the drawing instead.
                if (outLandmarks != null && outLandmarks.Count == MXConfig.MX_NUM_LANDMARKS * 2) {
                    Vector2Int resolution = tracker.GetCameraResolution();
                    drawLandmarksNow(outLandmarks, resolution.x, resolution.y);
                } else {
                    if (!cleaned) clearLandmarksNow();
                }
            }

        }

    }


    /// <summary>
    /// Move all dots away, pharew!
    /// </summary>
    private void clearLandmarksNow() {
        // Far outside the canvas, so the dots and lines drop out of view without being disabled.
        Vector2 zero = new Vector2(100000, 100000);

        for (int i = 0; i < MXConfig.MX_NUM_LANDMARKS; ++i) {
            dots[i].localPosition = zero;
        }

        for (int i = 0; i < FaceLines.Points.Length; ++i) {
            FaceLines.Points[i] = zero;
        }

        int currentFillID = 0;
        foreach (var line in faceLines.Where(line => line.Fill)) {
            // Fresh arrays are all zero, which collapses each fill polygon onto one point.
            FaceLineFill.PathList[currentFillID].Points = new Vector2[line.LineCount];
            currentFillID++;
        }
        FaceLineFill.SetAllDirty();

        FaceLines.SetVerticesDirty();

        cleaned = true;
    }

    private void drawLandmarksNow(List<float> landmarks, float width, float height) {

        float invertX = 1;
        float invertY = 1f;
        float dirMultX = 1;
        float dirMultY = -1f;
        float canvasWidth = LandmarkCanvasRectTransform.rect.width;
        float canvasHeight = LandmarkCanvasRectTransform.rect.height;

        for (int i = 0; i < MXConfig.MX_NUM_LANDMARKS; ++i) {
            int currIndex = i * 2;

            // Maps camera pixels to canvas space centred on the middle, with y flipped so pixel
            // row 0 lands on the top edge. Example with a 1280x720 camera and an 800x450 canvas: x
            // 640 gives 640/1280*800-400 = 0, and y 0 gives 0 + 225 = 225.
            currentPos[i] = new Vector2(
                invertX * landmarks[currIndex] * dirMultX / width * canvasWidth - canvasWidth / 2f,
                invertY * landmarks[currIndex + 1] * dirMultY / height * canvasHeight + canvasHeight / 2f
            );

            dots[i].localPosition = currentPos[i];

            // Scales change only while a highlight is chosen in the editor; otherwise each dot
            // keeps the scale it already has.
            if (Application.isEditor && highlightLandmark >= 0) {
                if (highlightLandmark == i) {
                    dots[i].localScale = Vector3.one * 0.35f;
                }
                else {
                    dots[i].localScale = Vector3.one * 0.2f;
                }
            }
        }

        // Resizes the canvas to the camera's aspect ratio at the current height, e.g. 1280/720 ×
        // 450 = 800. The positions above used the width from before this call, so a changed aspect
        // ratio shows fully from the next frame.
        float canvasWidthFixed = width / height * canvasHeight;
        LandmarkCanvasRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, canvasWidthFixed);






        int curLine = 0;
        foreach (var line in faceLines) {
            int fillID = 0;
            UIPolygon.Polygon currentFill = line.Fill ? FaceLineFill.PathList[line.PolygonID] : null;

            // Each step writes one segment from landmark i to i+1, so End is reached as the end
            // point of the last segment.
            for (int i = line.Start; i < line.End; ++i) {
                FaceLines.Points[curLine] = currentPos[i];
                FaceLines.Points[curLine + 1] = currentPos[i + 1];
                curLine += 2;

                if (line.Fill && fillID < currentFill.Points.Length) {
                    currentFill.Points[fillID] = currentPos[i];
                    fillID++;
                }
            }

            // Adds the closing segment from End back to Start. End becomes the last fill vertex,
            // so brow_left gets vertices 33 to 41, nine in all.
            if (line.Loops) {
                FaceLines.Points[curLine] = currentPos[line.End];
                FaceLines.Points[curLine + 1] = currentPos[line.Start];
                curLine += 2;
                if (line.Fill) {
                    currentFill.Points[fillID] = currentPos[line.End];
                }
            }

        }
        FaceLineFill.SetAllDirty();

        FaceLines.SetVerticesDirty();

        cleaned = false;
    }

    /// <summary>
    /// When false, Update stops redrawing and whatever was drawn last stays in place rather than
    /// being cleared.
    /// </summary>
    public void SetState(bool trackingStatus) {
        if (!PlatformHelper.IsDesktop) return;

        visible = trackingStatus;
    }

    public void TrackerStarted() {
        if (!PlatformHelper.IsDesktop) return;

        startedAtLeastOnce = true;
    }

}
