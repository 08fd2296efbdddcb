/*
 * Makes a loaded Live2D model act as a clickable scene item. Initialize moves it to the Live2D
 * layer under SceneObjects at a base scale, adds disabled raycast components to every art mesh,
 * and gives its physics the item's movement tracker. On a left click, Update raycasts the mouse
 * against the art meshes and records the click; for an interactable, unlocked item it starts a
 * long-press timer and, if the item is the uppermost hovered one, enlarges two colliders that
 * LateUpdate shrinks again the same frame. Raycast is shared by click handling and
 * IsMouseHovering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Raycasting;
using Live2D.Cubism.Rendering;
using Mirror;
using UnityEngine;

public class Live2DItem : MonoBehaviour
{
    public const string DEBUG_TAG = "[Live2DItem]";

    /// <summary>
    /// Holding the button longer than this without moving the mouse opens the item's settings.
    /// </summary>
    private const float LONG_CLICK_THRESHOLD_SECONDS = 0.313f;
    /// <summary>
    /// Edge length given to both colliders for the frame in which a drag may start.
    /// </summary>
    private const float EXPANDED_BOX_COLLIDER_2D = 1000000.0f;
    public const float BASE_SCALE_LIVE2D_ITEM = 9.666667f;
    
    /// <summary>
    /// Shared by all instances and fetched on the first Initialize.
    /// </summary>
    private static VNetItemCrossPinningController vNetCrossPinController;

    private Vector3 mousePositionOnPress = Vector3.zero;
    bool loaded = false;
    VTubeStudioModel vtsModel;
    BoxCollider2D boxCollider;
    public BoxCollider2D itemBoxCollider;
    Camera live2DItemRaycastCamera;
    ItemMetadata itemInfo;
    bool interactable = false;

    /// <summary>
    /// Set by a click hit; read and cleared by GetAndResetClickedState.
    /// </summary>
    bool wasClicked = false;

    bool isPressed = false;
    float pressTimerSeconds = 0.0f;

    /// <summary>
    /// Update and LateUpdate do nothing until this finishes, as loaded is only set at the end.
    /// raycastCamera is the camera Raycast switches on briefly to build the mouse ray, and
    /// GameObject.Find needs an active object named SceneObjects.
    /// </summary>
    public void Initialize(VTubeStudioModel model, ItemMetadata info, Camera raycastCamera)
    {
        //basic setup
        if (vNetCrossPinController == null)
            vNetCrossPinController = SingletonMonoBehaviour<VNetItemCrossPinningController>.Instance();

        interactable = false;
        itemInfo = info;
        vtsModel = model;
        CubismModel vtsModelComponent = vtsModel.Live2DModel;
        live2DItemRaycastCamera = raycastCamera;

        //line up layers
        int l2dLayerId = LayerMask.NameToLayer("Live2DLayer");

        vtsModelComponent.gameObject.layer = l2dLayerId;

        vtsModelComponent.transform.SetChildLayers(l2dLayerId);


        //line up transform

        //parent to scene objects
        vtsModelComponent.transform.SetParent(GameObject.Find("SceneObjects").transform, false);

        //nullifying local position
        vtsModelComponent.transform.localPosition = Vector3.zero;

        //base scale for live2d items
        vtsModelComponent.transform.localScale = new Vector3(BASE_SCALE_LIVE2D_ITEM, BASE_SCALE_LIVE2D_ITEM, 1.0f);

        //set up raycasting for all art meshes - only turned on while raycasting, for performance
        foreach (CubismDrawable drawable in vtsModelComponent.Drawables)
        {
            CubismRaycastable raycastComp = drawable.gameObject.AddComponent<CubismRaycastable>();
            raycastComp.Precision = CubismRaycastablePrecision.Triangles;
            raycastComp.enabled = false;
        }

        //set up back to front sorting
        vtsModelComponent.GetComponent<CubismRenderController>().SortingMode = CubismSortingMode.BackToFrontOrder;

        //set up hover detection for fading & sceneitem-dragging
        boxCollider = vtsModelComponent.gameObject.AddComponent<BoxCollider2D>();
        boxCollider.isTrigger = true;
        boxCollider.size = new Vector2(EXPANDED_BOX_COLLIDER_2D, EXPANDED_BOX_COLLIDER_2D);
        boxCollider.enabled = false;

        //be sure to provide the physics controller with the item movement tracker, which it uses to calculate forces for the physics keys
        Live2D.Cubism.Framework.Physics.CubismPhysicsController vtsModelComponentPhysicsController = vtsModelComponent.GetComponent<Live2D.Cubism.Framework.Physics.CubismPhysicsController>();
        // If either the tracker or the physics controller is missing, the physics simply gets no
        // tracker.
        ItemMovementTracker tracker = info.ItemObjectInScene.GetComponentInChildren<ItemMovementTracker>();
        if (tracker != null && vtsModelComponentPhysicsController != null)
            vtsModelComponentPhysicsController.SetMovementTracker(tracker);

        //done
        loaded = true;
    }

    private void Update()
    {
        if (!loaded)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            // Masked art meshes are not counted as hits here unless they are inverted-masked.
            List<Live2D.Cubism.Framework.Raycasting.CubismRaycastHit> allNonMaskArtMeshHits = Raycast(Live2DRaycastType.OnlyNonMaskArtMeshes);
            if (allNonMaskArtMeshHits != null && allNonMaskArtMeshHits.Count > 0)
            {
                wasClicked = true;

                //must currently be set here for popup behind proper item and is true since one of this items of this type was clicked
                ItemController.LastClickedOrLoadedLive2DItemUpdated();

                //was is clicked and item is not locked
                if (interactable && !itemInfo.IsLocked)
                {
                    pressTimerSeconds = 0.0f;
                    isPressed = true;

                    mousePositionOnPress = Input.mousePosition;

                    if (itemInfo.IsVNetItem)
                    {
                        vNetCrossPinController.VNetLive2DItemClicked(itemInfo);
                    }

                    //only allow item dragging if this was the top most item
                    SceneItem hoverItem = ItemController.GetLastUppermostHoveredItem();
                    // Dragging is only prepared when this item is the uppermost hovered one;
                    // clicks on lower items still set wasClicked.
                    if (hoverItem != null && hoverItem.ItemInfo == itemInfo)
                    {
                        // The item collider is looked up three parents above this object once and
                        // then cached.
                        if (itemBoxCollider == null)
                            itemBoxCollider = transform.parent.parent.parent.GetComponent<BoxCollider2D>();

                        if (itemBoxCollider != null)
                            itemBoxCollider.size = new Vector2(EXPANDED_BOX_COLLIDER_2D, EXPANDED_BOX_COLLIDER_2D);


                        // Both colliders stay enlarged only until LateUpdate of this frame.
                        boxCollider.enabled = true;
                    }
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            pressTimerSeconds = 0.0f;
            isPressed = false;
        }

        if (isPressed)
        {
            pressTimerSeconds += Time.deltaTime;

            // The press ends either on mouse-up or here; settings open only if the mouse position
            // exactly equals the one recorded on press.
            if (pressTimerSeconds > LONG_CLICK_THRESHOLD_SECONDS)
            {
                pressTimerSeconds = 0.0f;
                isPressed = false;

                if (mousePositionOnPress == Input.mousePosition)
                {
                    itemInfo.SceneItemComponent.OpenSettingsForThisItem();
                }
            }
        }
    }

    /// <summary>
    /// Read-and-clear, so each click is reported once.
    /// </summary>
    public bool GetAndResetClickedState()
    {
        bool oldState = wasClicked;
        wasClicked = false;

        return oldState;
    }

    private void LateUpdate()
    {
        if (!loaded)
            return;

        // The item collider is shrunk to a tiny size rather than disabled, and the hover collider
        // is switched off again.
        if (boxCollider.enabled)
        {
            if (itemBoxCollider != null)
                itemBoxCollider.size = new Vector2(0.0001f, 0.0001f);
            boxCollider.enabled = false;
        }
    }

    public bool IsMouseHovering()
    {
        // A locked item never counts as hovered, and no raycast is done for it.
        return !itemInfo.IsLocked && Raycast(Live2DRaycastType.OnlyNonMaskArtMeshes).Count > 0;
    }

    /// <summary>
    /// Returns an empty list if no model is set. The result array has one slot per drawable, which
    /// caps the hit count; hits are sorted by renderer sortingOrder, lowest first. AllArtMeshes
    /// keeps masked meshes, while OnlyNonMaskArtMeshes keeps only unmasked or inverted-masked ones.
    /// </summary>
    public List<Live2D.Cubism.Framework.Raycasting.CubismRaycastHit> Raycast(Live2DRaycastType raycastType)
    {
        if (vtsModel == null)
            return new List<Live2D.Cubism.Framework.Raycasting.CubismRaycastHit>();

        var results = new Live2D.Cubism.Framework.Raycasting.CubismRaycastHit[vtsModel.Live2DModel.Drawables.Length];

        // The camera is active only while the ray is built, and the raycastables only while
        // casting, so neither stays on between calls.
        SetRaycastCameraOn(true);
        var ray = live2DItemRaycastCamera.ScreenPointToRay(Input.mousePosition);
        SetRaycastCameraOn(false);

        bool includeMaskedArtMeshes = raycastType == Live2DRaycastType.AllArtMeshes;
        SetModelRaycastable(true);
        var hitCount = vtsModel.Live2DModel.GetComponent<CubismRaycaster>().Raycast(ray, results);
        SetModelRaycastable(false);
        bool includeHitBoxArtMeshes = true;

        results = results.Take(hitCount)
            .OrderBy((CubismRaycastHit hit) => hit.Drawable.GetComponent<UnityEngine.MeshRenderer>().sortingOrder)
            .Where((CubismRaycastHit hit) => includeMaskedArtMeshes || hit.Drawable.IsInverted || (!includeMaskedArtMeshes && !hit.Drawable.IsMasked))
            .Where((CubismRaycastHit hit) => includeHitBoxArtMeshes || (!includeHitBoxArtMeshes && !hit.Drawable.name.ToLower().Contains("hitarea")))
            .ToArray();

        return new List<Live2D.Cubism.Framework.Raycasting.CubismRaycastHit>(results);
    }

    void SetModelRaycastable(bool isRaycastable)
    {
        var raycastables = gameObject.GetComponentsInChildren<CubismRaycastable>();
        foreach (var r in raycastables)
        {
            r.enabled = isRaycastable;
        }
    }

    private void SetRaycastCameraOn(bool turnOn)
    {
        live2DItemRaycastCamera.gameObject.SetActive(turnOn);
        live2DItemRaycastCamera.enabled = turnOn;
    }

    public VTubeStudioModel GetItemModel()
    {
        return vtsModel;
    }

    public void UpdateInteractableState(bool allowInteraction)
    {
        interactable = allowInteraction;
    }

    [EditorCools.Button]
    void setInteractable()
    {
        UpdateInteractableState(true);
    }
}
