/*
 * Publishes the main model's convex outline to subscribed sessions at about 15 updates per second.
 * Subscription changes call startStopHullCheckLoop, which recomputes whether any subscriber asked
 * to draw the outline, toggles the painter, and starts or cancels the repeating HullCheckLoop. On
 * each tick HullCheckLoop asks ModelMeshHullChecker for the hull, either as a reused array plus
 * count or as a list depending on UseZeroGCHullCalculation. Trigger then copies the hull into one
 * event per session along with its center and the window size. The loop cancels itself once no
 * session is subscribed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Handler_ModelOutlineEvent : APIEventSingletonMonoBehaviour<Handler_ModelOutlineEvent, Config_ModelOutlineEvent, ModelOutlineEvent>
{
    private const APIEvent handledEventType = APIEvent.ModelOutlineEvent;
    private const bool hasConfig = true;

    /// <summary>
    /// Chooses the array-plus-count path or the list path; HullCheckLoop and Trigger both branch on
    /// it, so they must read the same buffer.
    /// </summary>
    public bool UseZeroGCHullCalculation;

    /// <summary>
    /// Array filled by the zero-GC path; only its first convexHullCount entries are valid.
    /// </summary>
    private Vector2[] convexHull = new Vector2[0];
    private List<Vector2> convexHull_Legacy = new List<Vector2>();
    private ModelMeshHullChecker hullChecker;
    private int convexHullCount = 0;

    // We check the mesh and calculate the convex hull at 15FPS.
    private const float hullCheckLoopSleepTime = 1.0f / 15.0f;

    /// <summary>
    /// True when at least one subscriber's config has draw set; it drives the painter and is passed
    /// to the hull checker.
    /// </summary>
    private bool paintOutlines = false;

    public void Awake()
    {
        InitializeSingleton(this);
    }

    public override bool InitEventHandler()
    {
        InitForEventType(APIEvent.ModelOutlineEvent, hasConfig);

        hullChecker = ModelMeshHullChecker.Instance();
        return hullChecker != null;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        // Unsubscribe:
        if (!subscriptionRequest.data.subscribe)
        {
            // The loop is re-evaluated after removal, so the last unsubscribe stops both the loop
            // and the painter.
            APIEventSubscriptionResult result = RemoveSubscription(subscriptionRequest.websocketSessionID);
            startStopHullCheckLoop();
            return result;
        }

        Config_ModelOutlineEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        // Subscribe:
        APIEventSubscriptionResult res = addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out Config_ModelOutlineEvent oldConfig);

        startStopHullCheckLoop();

        return res;
    }

    private void startStopHullCheckLoop()
    {
        updatePaintStatus();
        ModelOutlinePainter.Instance().SetPainterActive(paintOutlines);
        if (HasSubscribedSessions())
        {
            // Prevents stacking a second repeating invoke when another session subscribes while
            // the loop is already running.
            if (!IsInvoking("HullCheckLoop"))
            {
                Debug.Log($"[ModelMeshHullChecker] Starting model mesh convex hull calculator loop at {1/hullCheckLoopSleepTime} FPS as requested by API.");
                InvokeRepeating("HullCheckLoop", hullCheckLoopSleepTime, hullCheckLoopSleepTime);
            }
        }
        else
        {
            Debug.Log("[ModelMeshHullChecker] Stopping model mesh convex hull calculator loop.");
            CancelInvoke("HullCheckLoop");
        }
    }

    private void updatePaintStatus()
    {
        paintOutlines = false;
        if (Handler_ModelOutlineEvent.AtLeastOneSessionSubscribed)
        {
            foreach (KeyValuePair<string, Config_ModelOutlineEvent> data in subscribedSessions)
            {
                if (data.Value != null && data.Value.draw)
                {
                    paintOutlines = true;
                    break;
                }
            }
        }
    }

    private void HullCheckLoop()
    {
        if (Handler_ModelOutlineEvent.AtLeastOneSessionSubscribed)
        {
            bool draw = paintOutlines;

            if (UseZeroGCHullCalculation)
            {
                convexHull = hullChecker.GetCurrentModelHull_ZeroGC(out int outSize, draw, false);
                // The count is zero when the array is null or empty or the reported size is not
                // positive; otherwise it is the reported size.
                convexHullCount = (convexHull == null || convexHull.Length == 0 || outSize <= 0) ? 0 : outSize;
            }
            else
            {
                convexHull_Legacy = hullChecker.GetCurrentModelHull(draw, false);
            }

            Trigger();
        }
        else
        {
            // Turn off the loop if not used.
            Debug.Log("[ModelMeshHullChecker] Stopping model mesh convex hull calculator loop.");
            CancelInvoke("HullCheckLoop");
            updatePaintStatus();
            ModelOutlinePainter.Instance().SetPainterActive(false);
        }
    }

    private static readonly List<Vector2> EMPYT_HULL = new List<Vector2>();

    public void Trigger()
    {
        if (notInitializedOrNoSubscriptions())
        {
            return;
        }

        // Trigger event response for all subscribed sessions:

        List<APIBaseMessage<ModelOutlineEvent>> responseList = prepareResponseList<ModelOutlineEvent>();

        VTubeStudioModel model = VTubeStudioModelLoader.GetMainModel();
        if (model == null)
        {
            return;
        }

        List<Vector2> hull = null;
        if (UseZeroGCHullCalculation)
        {
            if(convexHull == null || convexHullCount == 0)
            {
                hull = EMPYT_HULL;
            }
            else
            {
                // The valid prefix is copied into a new list, so events do not share the array
                // that the next tick overwrites.
                hull = new List<Vector2>(convexHullCount);
                for (int i = 0; i < convexHullCount; i++)
                {
                    hull.Add(convexHull[i]);
                }
            }
        }
        else
        {
            if (convexHull_Legacy == null || convexHull_Legacy.Count == 0)
            {
                hull = EMPYT_HULL;
            }
            else
            {
                // The legacy list is handed out directly and shared by all sessions' events.
                hull = convexHull_Legacy;
            }
        }

        Vector2 center = GetCenter(hull);

        // All sessions receive the same hull list and center; the config only affects painting.
        foreach (KeyValuePair<string, Config_ModelOutlineEvent> sub in subscribedSessions)
        {
            APIBaseMessage<ModelOutlineEvent> toSend = GetBasicResponse<ModelOutlineEvent>(sub.Key);

            toSend.data = new ModelOutlineEvent();
            toSend.data.modelID = model.ModelJSON.ModelID;
            toSend.data.modelName = model.ModelJSON.Name;
            toSend.data.convexHull = hull;
            toSend.data.convexHullCenter = center;
            // Screen size in pixels at send time.
            toSend.data.windowSize = new Vector2Int(Screen.width, Screen.height);

            responseList.Add(toSend);
        }

        // Send everything at once:
        Dispatch(responseList);
    }

    /// <summary>
    /// Averages the hull points rather than computing an area centroid; for example, (0,0), (2,0),
    /// (2,2) gives (1.33, 0.67). Returns zero for a null or empty list.
    /// </summary>
    public static Vector2 GetCenter(List<Vector2> convexHull)
    {
        if (convexHull == null || convexHull.Count == 0)
        {
            return Vector2.zero;
        }

        float x = 0;
        float y = 0;
        foreach (Vector2 hullPoint in convexHull)
        {
            x += hullPoint.x;
            y += hullPoint.y;
        }

        return new Vector2(x / convexHull.Count, y / convexHull.Count);
    }

    /// <summary>
    /// Array overload of the same average over every element, returning zero for null or empty
    /// input.
    /// </summary>
    public static Vector2 GetCenter(Vector2[] convexHull)
    {
        if (convexHull == null || convexHull.Length == 0)
        {
            return Vector2.zero;
        }

        float x = 0;
        float y = 0;
        foreach (Vector2 hullPoint in convexHull)
        {
            x += hullPoint.x;
            y += hullPoint.y;
        }

        return new Vector2(x / convexHull.Length, y / convexHull.Length);
    }
}
