/*
 * Keeps the set of on-screen widgets, keyed by widget ID, and tracks which ones are being dragged
 * or hovered, so other code can ask through a static check whether the pointer currently belongs
 * to a widget. LoadWidget instantiates a prefab under WidgetContainer and keeps it only if its
 * Initialize succeeds. DeleteWidget destroys a widget, drops it from every list and recomputes the
 * counts and the blocking flag. Widgets report drag, hover and click events back, and dragging or
 * clicking raises a widget above its siblings. Awake clears template widgets out of the container
 * and pins the container's edges to its anchors.
 */
using EditorCools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;


public class WidgetController : SingletonMonoBehaviour<WidgetController>
{
    public const string LOG_TAG = "[WidgetController]";
    
    /// <summary>
    /// Widgets currently instantiated; LoadWidget refuses to add a second widget with an ID already
    /// in this list.
    /// </summary>
    [SerializeField]
    private List<VTSWidget> loadedWidgets = new List<VTSWidget>();
    
    [SerializeField]
    private List<VTSWidget> draggingWidgets = new List<VTSWidget>();
    
    [SerializeField]
    private List<VTSWidget> hoveredWidgets = new List<VTSWidget>();

    /// <summary>
    /// Static so WidgetIsDraggingOrBlockingCursor can be called without the instance; it is true
    /// while at least one widget is dragged or hovered.
    /// </summary>
    private static bool currentlyBlockingCursor = false;
    
    [SerializeField]
    private int activeDrags = 0;
    
    [SerializeField]
    private int activeHovers = 0;
    
    public VTSWidgetStartOptions widgetPrefab_FPSProfiler;
    public string widgetID_FPSProfiler;
    
    public RectTransform WidgetContainer;
    
    public int loadedWidgetCount = 0;

    public VTSWidgetStartOptions startOptionsTest;

    /// <summary>
    /// Each of these editor test buttons returns early outside play mode.
    /// </summary>
    [Button]
    public void load_TEST()
    {
        if (!Application.isPlaying)
            return;

        LoadWidget(startOptionsTest);
    }

    [Button]
    public void load_random_ID_TEST()
    {
        if (!Application.isPlaying)
            return;

        // A random six-character suffix gives each test load its own ID, so repeated presses
        // aren't rejected as duplicates.
        string id = "testID_" + StringHelper.GetRandomString(6);
        
        VTSWidgetStartOptions opts = new VTSWidgetStartOptions(startOptionsTest);
        opts.WidgetID = id;

        LoadWidget(opts);
    }

    [Button]
    public void delete_TEST()
    {
        if (!Application.isPlaying)
            return;
        
        DeleteWidget("testID_123456");
    }
    
    [Button]
    public void delete_all_TEST()
    {
        if (!Application.isPlaying)
            return;
        
        DeleteAllWidgets();
    }
    
    public void DeleteAllWidgets()
    {
        if (loadedWidgets.Count > 0)
        {
            // IDs are gathered first because DeleteWidget removes from loadedWidgets, and changing
            // a list inside its own foreach throws.
            List<string> widgetIDs = new List<string>();

            foreach (var w in loadedWidgets)
            {
                widgetIDs.Add(w.GetWidgetID());
            }

            foreach (var id in widgetIDs)
            {
                DeleteWidget(id);
            }
        }
    }

    public void DeleteWidget(string widgetID)
    {
        if (widgetID == null)
        {
            Debug.LogError("[WidgetController] Tried to delete widget with NULL widget ID.");
        }
        
        VTSWidget w = null;
        
        // The loop does not stop at the first match, so the last widget with this ID is the one
        // deleted.
        foreach (var widget in loadedWidgets)
        {
            if (widget.GetWidgetID().EQ(widgetID))
            {
                w = widget;
            }
        }

        if (w != null)
        {
            w.DestroyInstance();
            loadedWidgets.Remove(w);
            
            Debug.Log("[WidgetController] Deleted widget with ID \"" + widgetID + "\".");
        }
        else
        {
            Debug.Log("[WidgetController] Could not delete widget with ID \"" + widgetID + "\": Widget not found.");
        }
        
        // A deleted widget is also taken out of the hover and drag lists, otherwise its stale
        // entry would keep currentlyBlockingCursor true.
        if (w != null && hoveredWidgets.Contains(w))
        {
            hoveredWidgets.Remove(w);
            activeHovers = hoveredWidgets.Count.ClampBetween(0, 100000);
        }
        
        if (w != null && draggingWidgets.Contains(w))
        {
            draggingWidgets.Remove(w);
            activeDrags = draggingWidgets.Count.ClampBetween(0, 100000);
        }
        
        currentlyBlockingCursor = activeDrags > 0 || activeHovers > 0;
        
        loadedWidgetCount = loadedWidgets.Count;
    }

    public VTSWidget LoadWidget(VTSWidgetStartOptions widgetStartOptions)
    {
        if (widgetStartOptions == null || !widgetStartOptions.IsValid())
        {
            Debug.LogError("[WidgetController] Tried to load widget with NULL or invalid widget start options.");
            return null;
        }
        
        string widgetID = widgetStartOptions.WidgetID;
        
        foreach (var widget in loadedWidgets)
        {
            if (widget.GetWidgetID().EQ(widgetID))
            {
                Debug.Log("[WidgetController] Tried to load widget with ID \"" + widgetID + "\" but a widget with this ID is already loaded. Widget will not be loaded.");
                return null;
            }
        }

        // The instance is parented to WidgetContainer so it appears inside the widget area.
        VTSWidget newWidget = Instantiate(widgetStartOptions.WidgetPrefab, WidgetContainer);
        VTSWidget script = newWidget.GetComponent<VTSWidget>();

        // When initialization fails, the instance is destroyed and nothing is recorded, so the ID
        // stays free for a later load.
        if (!script.Initialize(widgetStartOptions))
        {
            if (newWidget != null)
                Destroy(newWidget.gameObject);
            
            Debug.Log("[WidgetController] Failed to load widget with ID \"" + widgetID + "\".");
            return null;
        }
        
        loadedWidgets.Add(script);
        loadedWidgetCount = loadedWidgets.Count;
        
        Debug.Log("[WidgetController] Loaded widget with ID \"" + widgetID + "\".");

        return script;
    }

    public bool IsWidgetLoaded(string widgetID)
    {
        // Null, empty or whitespace IDs report false.
        if (widgetID != null && !widgetID.IsNullOrEmptyOrWhitespace())
        {
            foreach (var w in loadedWidgets)
            {
                if (w.GetWidgetID().EQ(widgetID))
                    return true;
            }
        }

        return false;
    }

    void Awake()
    {
        loadedWidgetCount = 0;
        
        InitializeSingleton(this);
        
        int preparedTemplateCount = 0;
        
        // Passing true includes inactive children, so disabled templates in the container are
        // found too; DestroyTemplate is called on each one and each is counted.
        VTSWidget[] templates = WidgetContainer.GetComponentsInChildren<VTSWidget>(true);
        if (templates != null && templates.Length > 0)
        {
            foreach (var t in templates)
            {
                t?.DestroyTemplate();
                preparedTemplateCount++;
            }
        }
        
        RawImage image = WidgetContainer.GetComponent<RawImage>();
        if (image != null)
        {
            Destroy(image);
        }

        RectTransform rect = WidgetContainer.GetComponent<RectTransform>();
        // Zero offsets put the container's edges exactly on its anchors, so with stretched anchors
        // it fills its parent.
        rect.offsetMin = new Vector2(0, 0);
        rect.offsetMax = new Vector2(0, 0);

        if (preparedTemplateCount > 0)
        {
            Debug.Log(
                $"{LOG_TAG} Prepared {preparedTemplateCount} widget template{preparedTemplateCount.Plural()}.");
        }
        else
        {
            Debug.Log("[WidgetController] No widget templates found. Deactivating widget system.");
        }
    }

    void Start()
    {
    }

    public static bool WidgetIsDraggingOrBlockingCursor()
    {
        return currentlyBlockingCursor;
    }

    public void DragStartedStopped(VTSWidget widget, bool started)
    {
        if (widget == null)
            return;
        
        if (started && !draggingWidgets.Contains(widget))
        {
            draggingWidgets.Add(widget);
        }
        else if (!started && draggingWidgets.Contains(widget))
        {
            draggingWidgets.Remove(widget);
        }

        // Counts are rebuilt from the lists rather than incremented, so repeated reports for one
        // widget can't make them drift; two starts followed by one stop leave activeDrags at 0.
        activeDrags = draggingWidgets.Count;
        activeDrags = activeDrags.ClampBetween(0, 100000);
        currentlyBlockingCursor = activeDrags > 0 || activeHovers > 0;
        
        if (started)
        {
            // Starting a drag makes the widget the last sibling, which draws it above the other
            // widgets in the container.
            bringToFront(widget);
        }
    }

    public void HoverStartedStopped(VTSWidget widget, bool started)
    {
        if (widget == null)
            return;
        
        if (started && !hoveredWidgets.Contains(widget))
        {
            hoveredWidgets.Add(widget);
        }
        else if (!started && hoveredWidgets.Contains(widget))
        {
            hoveredWidgets.Remove(widget);
        }

        activeHovers = hoveredWidgets.Count;
        activeHovers = activeHovers.ClampBetween(0, 100000);
        currentlyBlockingCursor = activeDrags > 0 || activeHovers > 0;
    }

    public void WidgetClicked(VTSWidget widget, PointerEventData pointerData)
    {
        bringToFront(widget);
    }

    private void bringToFront(VTSWidget widget)
    {
        widget?.transform?.SetAsLastSibling();
    }

    public void WidgetLoadedForceBringToFront(VTSWidget widget)
    {
        if (widget != null)
        {
            bringToFront(widget);
        }
    }

    /// <summary>
    /// Deletes the FPS profiler widget when one with widgetID_FPSProfiler is loaded, and otherwise
    /// loads it from its start options.
    /// </summary>
    public void ToggleWidget_FPS()
    {
        if (IsWidgetLoaded(widgetID_FPSProfiler))
        {
            DeleteWidget(widgetPrefab_FPSProfiler.WidgetID);
        }
        else
        {
            LoadWidget(widgetPrefab_FPSProfiler);
        }
    }
}
