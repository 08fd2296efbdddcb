/*
 * Detects mouse clicks each frame and reports them to the subscribed sessions, including which art
 * meshes of the main model were hit. Update polls the three standard buttons, and only when one
 * went down does it run checkModelClick, which raycasts the main model and fills the static
 * clickedArtMeshes list. Trigger is then called once for each pressed button, every call reading
 * that same list, and the list is emptied at the end of the frame. Trigger converts the mouse
 * position to a -1 to 1 range over the window and sends one message per session, skipping sessions
 * that asked only for clicks on the model when nothing was hit. When Trigger is called from
 * outside with a custom button ID, it reads clickedArtMeshes as it stands, which Update empties
 * after each click frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Framework.Raycasting;

public class Config_ModelClickedEvent : IAPIEventConfig
{
    /// <summary>
    /// When true, the session only receives clicks that hit at least one valid art mesh.
    /// </summary>
    public bool onlyClicksOnModel;
}

[System.Serializable]
public class ModelClickedEvent : IAPIMessage
{
    public bool modelLoaded;
    public string loadedModelID;
    public string loadedModelName;
    public bool modelWasClicked;
    public int mouseButtonID;
    public Vector2 clickPosition;
    public Vector2Int windowSize;

    // NEW since version 1.19
    public int clickedArtMeshCount;
    /// <summary>
    /// Ordered front to back toward the viewer, with artMeshOrder 0 being the frontmost valid hit.
    /// </summary>
    public List<ArtMeshHit> artMeshHits;


    [System.Serializable]
    public class ArtMeshHit
    {
        public int artMeshOrder;
        public bool isMasked;
        public CubismRaycaster.CubismRaycastBarycentricHitInfo hitInfo;
    }
}

/// <summary>
/// WebSocket API handler for the "ModelClickedEvent" event.
/// </summary>
public class Handler_ModelClickedEvent : APIEventSingletonMonoBehaviour<Handler_ModelClickedEvent, Config_ModelClickedEvent, ModelClickedEvent>
{
    private const APIEvent handledEventType = APIEvent.ModelClickedEvent;
    private const bool hasConfig = true;

    #region Private variables
    /// <summary>
    /// Set and reset within a single Update call, so they never carry over from one frame to the
    /// next.
    /// </summary>
    private static bool leftClickThisFrame = false;
    private static bool rightClickThisFrame = false;
    private static bool midClickThisFrame = false;
    /// <summary>
    /// Shared by checkModelClick, which fills it, and Trigger, which copies it; it is emptied again
    /// in the same frame.
    /// </summary>
    private static List<ModelClickedEvent.ArtMeshHit> clickedArtMeshes = new List<ModelClickedEvent.ArtMeshHit>();

    /// <summary>
    /// Raw raycast hits from the last click, kept for inspection in the editor and filled only
    /// while playing there.
    /// </summary>
    [SerializeField]
    public List<CubismRaycastHit> lastHits_DEBUG = new List<CubismRaycastHit>();
    #endregion


    #region Unity Callbacks

    public void Awake()
    {
        InitializeSingleton(this);
    }
    #endregion


    public override bool InitEventHandler()
    {
        InitForEventType(handledEventType, hasConfig);
        return true;
    }

    public override APIEventSubscriptionResult SubscriptionUpdate(APIBaseMessage<EventSubscriptionRequest> subscriptionRequest)
    {
        if (!subscriptionRequest.data.subscribe) // Unsubscribe request
        {
            return RemoveSubscription(subscriptionRequest.websocketSessionID);
        }

        //Check if config exists
        Config_ModelClickedEvent config = deserializeAndGetConfig(subscriptionRequest.data.message);
        if (config == null)
        {
            return jsonConfigError(subscriptionRequest);
        }

        //Subscribe only if not already subscribed
        return addOrUpdateSubscription(subscriptionRequest.websocketSessionID, config, out _);
    }

    /// <summary>
    /// mouseButtonID: 0 for left, 1 for right, 2 for middle. Custom buttons have custom IDs assigned by the app to not intersect with these.
    /// </summary>
    public void Trigger(int mouseButtonID)
    {
        if (notInitializedOrNoSubscriptions()) return;

        //Prepare response to subscribed sessions
        List<APIBaseMessage<ModelClickedEvent>> responses = prepareResponseList();


        VTubeStudioModel vtsModel = VTubeStudioModelLoader.GetMainModel();

        // A model counts as loaded only if it has model JSON and a non-null model ID, so sessions
        // never receive a partial identity.
        bool modelLoaded = vtsModel != null && vtsModel.ModelJSON != null && vtsModel.ModelJSON.ModelID != null;

        Vector3 plainMousePos = Input.mousePosition;
        // Example: on a 1920-pixel-wide window, x = 480 gives 480/1920*2-1 = -0.5, the centre
        // gives 0 and the left edge gives -1. Clamping keeps positions outside the window within
        // range, and y is -1 at the bottom because Unity measures mouse position from the
        // bottom-left corner.
        float clickPosX = ((plainMousePos.x / Screen.width) * 2f - 1f).ClampBetween(-1f, 1f);
        float clickPosY = ((plainMousePos.y / Screen.height) * 2f - 1f).ClampBetween(-1f, 1f);

        int artMeshCount = clickedArtMeshes.Count;
        // Based only on valid hits kept by checkModelClick, not on every raw raycast hit.
        bool modelWasClicked = artMeshCount > 0;


        foreach (KeyValuePair<string, Config_ModelClickedEvent> session in subscribedSessions)
        {
            if (session.Value == null) continue; // Shouldn't happen, would be an error

            //Don't trigger if "onlyClicksOnModel" is enabled and there was no model click
            if (session.Value.onlyClicksOnModel && !modelWasClicked) continue;


            // Everything the session receives is built inside this loop, so a skipped session gets
            // nothing at all.
            APIBaseMessage<ModelClickedEvent> individualResponse = GetBasicResponse<ModelClickedEvent>(session.Key);
            individualResponse.data = new ModelClickedEvent();

            // Save current model config state
            individualResponse.data.modelLoaded = modelLoaded;
            individualResponse.data.loadedModelID = modelLoaded ? vtsModel.ModelJSON.ModelID : string.Empty;
            individualResponse.data.loadedModelName = modelLoaded ? vtsModel.ModelJSON.Name : string.Empty;
            individualResponse.data.mouseButtonID = mouseButtonID;
            individualResponse.data.clickedArtMeshCount = artMeshCount; //Deprecated
            individualResponse.data.modelWasClicked = modelWasClicked;
            individualResponse.data.clickPosition = new Vector2(clickPosX, clickPosY);

            individualResponse.data.windowSize = new Vector2Int(Screen.width, Screen.height);

            // Each response gets its own copy, because clickedArtMeshes is cleared at the end of
            // the frame and is reused on the next click.
            individualResponse.data.artMeshHits = clickedArtMeshes.ToList(); // Instantiate new list to prevent changes later and because the later clear() breaks it

            responses.Add(individualResponse);
        }

        Dispatch(responses);
    }


    private void Update()
    {
        // Without subscribers, input is not polled and no raycast is run.
        if (!AtLeastOneSessionSubscribed) return;

        leftClickThisFrame = Input.GetMouseButtonDown(0);
        rightClickThisFrame = Input.GetMouseButtonDown(1);
        midClickThisFrame = Input.GetMouseButtonDown(2);


        //Check if any click happended this frame - otherwise don't do anything
        if (!leftClickThisFrame && !rightClickThisFrame && !midClickThisFrame) return;


        // The model is raycast once per frame, even when several buttons went down together, and
        // every Trigger call below shares that result.
        checkModelClick();


        // Example: left and right pressed in the same frame produce two messages per session, with
        // IDs 0 and 1 and the same hit list.
        if (leftClickThisFrame)
        {
            Trigger(0);
        }

        if (rightClickThisFrame)
        {
            Trigger(1);
        }

        if (midClickThisFrame)
        {
            Trigger(2);
        }


        leftClickThisFrame = false;
        rightClickThisFrame = false;
        midClickThisFrame = false;

        // Clearing here stops this frame's hits from leaking into a later Trigger call made from
        // outside Update.
        clickedArtMeshes.Clear();
    }

    private void checkModelClick()
    {
        // Cleared first, so on non-desktop platforms or with no main model the list stays empty
        // and the click counts as not hitting the model.
        clickedArtMeshes.Clear();

        if (!PlatformHelper.IsDesktop) return;


        VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
        if (mainModel == null) return;


        //Collect all clicked ArtMeshes
        List<CubismRaycastHit> hits = mainModel.Raycast(Live2DRaycastType.AllArtMeshes, null);

        // Order by artmesh order. Ingame these are ordered front-to-back, with front-to-back the meaning from in-game camera position.
        // With "front" meaning towards the viewer/camera.
        hits.Reverse();

        bool hitsFound = hits.HasItems();

        // Counts only hits that are kept. Example: valid, invalid, valid gives artMeshOrder 0 and
        // 1 with no gap.
        int i = 0;

        if (hitsFound)
        {
            foreach (CubismRaycastHit hit in hits)
            {
                if (hit.Drawable != null && hit.BarycentricHit != null && hit.BarycentricHit.hitValid)
                {
                    ModelClickedEvent.ArtMeshHit newHit = new ModelClickedEvent.ArtMeshHit();

                    newHit.isMasked = hit.Drawable.IsMasked;
                    newHit.artMeshOrder = i++;
                    newHit.hitInfo = hit.BarycentricHit;
                    // The model ID is written into the hit info object that came from the raycast.
                    newHit.hitInfo.modelID = mainModel.ModelJSON.ModelID;

                    clickedArtMeshes.Add(newHit);
                }
            }
        }

        //Debug
        if (Application.isEditor && Application.isPlaying)
        {
            // The debug list keeps every raw hit, invalid ones included, in the reversed order.
            lastHits_DEBUG.Clear();
            lastHits_DEBUG.AddRange(hits);
        }
    }
}
