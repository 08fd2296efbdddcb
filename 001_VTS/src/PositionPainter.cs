/*
 * Draws debug markers for world positions through a UI line renderer on desktop. Callers register
 * named groups of points with SetDebugPoints. Each call updates or removes one group, then
 * rebuilds the line from every group left and projects each point into PainterRect. The object
 * turns itself on while any group exists and off when the last one is removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PositionPainter : SingletonMonoBehaviour<PositionPainter>
{
    public class PositionPainterGroup
    {
        public string ID;
        public Color LineColor;
        public List<Vector3> Positions;
    }

    private const string ALL_ITEM_POSITION_PAINT_ID = "ALL_ITEM_POS_TEST";

    public UnityEngine.UI.Extensions.UILineRenderer UILines;

    public List<Vector2> UILineList = new List<Vector2>();

    public Camera LineDebugCamera;

    public Camera MainCamera;

    public Canvas LineCanvas;

    public RectTransform PainterRect;

    Dictionary<string, PositionPainterGroup> debugGroupDictionary = new Dictionary<string, PositionPainterGroup>();

    private void Awake()
    {
        // On other platforms Awake neither registers the singleton nor disables the object.
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        InitializeSingleton(this);
        disableNow();
    }

    private void Start()
    {
    }

    private void disableNow()
    {
        UILines.enabled = false;
        this.enabled = false;
        this.gameObject.SetActive(false);
    }

    void paint(List<Vector2> positions)
    {
        // Fills a new array rather than reusing UILineList.
        UILines.Points = new Vector2[positions.Count];
        for (int i = 0; i < positions.Count; i++)
        {
            UILines.Points[i] = positions[i];
        }
    }

    public void SetDebugPoint(Vector3? pointToShowWorldPos, Color color, string ID)
    {
        // A null point removes the group with this ID, just as an empty list does.
        SetDebugPoints(
            pointToShowWorldPos != null ? new List<Vector3>() { pointToShowWorldPos.Value } : null,
            color,
            ID
            );
    }

    public void SetDebugPoints(List<Vector3> pointsToShowWorldPos, Color color, string ID)
    {
        if (ID == null)
        {
            return;
        }

        // A null or empty list removes the group; removing an ID that does not exist is not an
        // error.
        bool removeID = pointsToShowWorldPos == null || pointsToShowWorldPos.Count == 0;
        if (removeID)
        {
            if (debugGroupDictionary.ContainsKey(ID))
            {
                debugGroupDictionary.Remove(ID);
            }
        }
        else
        {
            if (!debugGroupDictionary.ContainsKey(ID))
            {
                debugGroupDictionary[ID] = new PositionPainterGroup();
            }
        }

        if (!removeID)
        {
            var painterGroup = debugGroupDictionary[ID];
            painterGroup.ID = ID;
            painterGroup.LineColor = color;
            // The caller's list itself is stored, so later changes to it appear at the next
            // rebuild.
            painterGroup.Positions = pointsToShowWorldPos;
        }

        if (debugGroupDictionary != null && debugGroupDictionary.Count > 0)
        {
            if (!this.enabled || !UILines.enabled)
            {
                this.enabled = true;
                UILines.enabled = true;
                this.gameObject.SetActive(true);
            }

            UILineList.Clear();
            foreach (var kvp in debugGroupDictionary)
            {
                foreach (Vector3 position in kvp.Value.Positions)
                {
                    // MainCamera gives screen pixels, which are then mapped into PainterRect's
                    // local space.
                    Vector2 screenPos = MainCamera.WorldToScreenPoint(position);

                    RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        PainterRect,
                        screenPos,
                        null, // use `null` for Screen Space - Overlay
                        out Vector2 canvasPos
                    );
                    UILineList.Add(canvasPos + Vector2.one * 0);
                    // Each point adds two vertices 0.001 apart, a tiny segment that makes a single
                    // point visible. Points from all groups go into one array, in dictionary
                    // order.
                    UILineList.Add(canvasPos + Vector2.one * 0.001f);
                }
            }

            paint(UILineList);
        }
        else
        {
            if (this.enabled || UILines.enabled)
            {
                disableNow();
            }
        }
    }
}
