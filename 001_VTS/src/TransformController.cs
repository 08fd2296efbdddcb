using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TouchScript.Gestures;

using EnhancedUI.EnhancedScroller;

using Lean.Gui;

/// <summary>
/// Drives the main model's transform from four sources: mouse scroll scaling and rotation, touch
/// gestures, hotkey moves and the in/out slide while loading. currentPosition, currentScale and
/// currentRotation are the committed state, and the transform is reset to them whenever movement is
/// blocked.
/// </summary>
public class TransformController : MonoBehaviour
{
    private const string LOG_TAG = "[TransformController]";

    public Camera modelCamera;
    public GraphicRaycaster raycaster;
    public EventSystem eventSystem;

    /// <summary>
    /// Target for the slide-out: x offset 150 with unit scale. MovingIn starts from the negative of
    /// this, so the model enters from the opposite side.
    /// </summary>
    private Vector3 positionOut = new Vector3(150, 0, 0);
    private Vector3 sizeOut = new Vector3(1, 1, 1);
    private Vector3 positionIn = new Vector3(0, 0, 0);
    private Vector3 sizeIn = new Vector3(1, 1, 1);

    [MinMaxSlider(0, 15)]
    public MinMax ScaleLimit = new MinMax(0.05f, 6.5f);
    [MinMaxSlider(0, 15)]
    public MinMax ScaleAbsoluteLimit = new MinMax(0.05f, 12.5f);
    public bool doNotScaleZ = true;

    public bool enableTransform = true;
    /// <summary>
    /// 0 means fully shown and 1 means fully moved out. The starting -1 lies outside that range, so
    /// the first frames ease it toward the target.
    /// </summary>
    public float modelControlFade = -1;
    private float fadeVelocity = -1;
    private Quaternion currentRotation = Quaternion.identity;
    /// <summary>
    /// Scroll state that is independent of the transform. checkForRotateAndScale writes it back
    /// every frame, so other changes to scale and z rotation are overwritten while scrolling is
    /// active.
    /// </summary>
    private float scaleStorage = 1;
    private float rotationStorage = 0;
    private float smoothedScrollDelta = 0;
    private float scrollVelocity = 0;

    private Vector3 currentScale; // the scale currently applied to this model
    private Vector3 currentPosition; // the position currently applied to this model

    public ExpressionEditorWindow ExpressionEditor;
    public MultiSelectionWindow MultiSelection;
    public VTubeStudioModelSelection modelSelectionBar;
    public ModelLockUnlockButton modelLockUnlock;
    public ColorPickerBackground colorPickerBackground;
    public TouchScript.Behaviors.Transformer modelTransformer;
    public ModelMovementState movementState = ModelMovementState.CanMove;
    public InfoWindowNamespace.InfoWindow InfoWindow;
    public ItemController ItemSystem;

    private Vector4 globalModelPosition = new Vector4(0,0, 1, 0);

    private Vector3 hotkeyTargetPosition = new Vector3(0, 0, 0);
    private Vector3 hotkeyTargetPositionVelocity = new Vector3(0, 0, 0);
    private Vector3 hotkeyTargetAngle = new Vector3(0, 0, 0);
    private Vector3 hotkeyTargetAngleVelocity = new Vector3(0, 0, 0);
    private Vector3 hotkeyTargetSize = new Vector3(0, 0, 0);
    private Vector3 hotkeyTargetSizeVelocity = new Vector3(0, 0, 0);
    private float currentMovementHotkeyFadeTime = 0.5f;
    private bool lockedMovementFromHotkey = false;

    /// <summary>
    /// Static so the read is available through CanClickAtPositionUINotInTheWay. The last-frame copy
    /// lets ClickableSprite be told only when the value changes.
    /// </summary>
    private static bool canClickAtPositionUINotInTheWay = false;
    private static bool canClickAtPositionUINotInTheWay_LastFrame = false;

    private VTubeStudioModel vtsModel;

    private bool uiDragActive = false;
    private bool mouseOverItem = false;
    private bool movementAllowed = false;
    private bool hoveringOverWebItem = false;
    private bool setPositionInstant = false;

    private static bool allowSpin = false;
    private static bool spinning = false;

    public static TransformController Instance = null;

    public enum ModelMovementState
    {
        CanMove = 0,
        MovingIn = 1,
        MovingOut = 2
    }

    private void Awake()
    {
        Instance = this;

        // Pushes the committed transform into the model's saved position once per second, starting
        // after 3 s.
        InvokeRepeating("SaveModelPositionRotationScale", 3f, 1f);

        // Delayed by 0.3 s so that config values are available before they are read.
        Invoke("LoadModelLockState", 0.3f); // later, because ConfigManager needs to awake first
    }
    private void LoadModelLockState()
    {
        // Load whether model movement is locked previously
        bool modelMovementLocked = ConfigManager.GetBool(ConfigManager.C_MODEL_MOVEMENT_LOCK_STATUS, false);
        enableTransform = !modelMovementLocked;
        Debug.Log(LOG_TAG + " Initial model drag lock state: " + (modelMovementLocked ? "locked" : "unlocked") + ".");
    }

    /// <summary>
    /// Order matters. The movement permission is computed first. The fade value is updated before
    /// applyInOutFadeMovement uses it. The model transform is settled before it is stored for VNet.
    /// </summary>
    void LateUpdate()
    {
        movementAllowed = MovemenAllowed();
        hoveringOverWebItem = ItemSystem.MouseHoveringInteractableWebItem();

        moveModelOutAndInWhenLoading();
        doItemMovement();
        moveModelIfNotLocked();
        applyInOutFadeMovement();
        storePositionForVNet();
    }
    private void Update()
    {
        // A press that starts over UI marks the whole drag as a UI drag until release, so sliding
        // off the UI does not start moving the model.
        if (Input.GetMouseButtonDown(0) && CheckIfOnUI().Item1)
        {
            uiDragActive = true;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            uiDragActive = false;
        }

        // Other lol features (allow model spinny when holding S and P)
        if (allowSpin && Input.GetKey(KeyCode.S) && Input.GetKey(KeyCode.P))
        {
            // Holding the keys restarts the 3 s timer, so spinning lasts 3 s past release.
            CancelInvoke("stopSpin");
            
            spinning = true;
            Invoke("stopSpin", 3f);
        }
    }
    private void stopSpin()
    {
        spinning = false;
    }

    // Make model move out from left side of screen
    public void MoveModelOut()
    {
        movementState = ModelMovementState.MovingOut;
    }

    // Make model move in from left side of screen
    public void MoveModelIn()
    {
        movementState = ModelMovementState.MovingIn;
    }

    // Move model out or in when loading
    private void moveModelOutAndInWhenLoading()
    {
        // The fade target is 1 only while moving out. Both MovingIn and CanMove ease toward 0.
        float targetFade = movementState == ModelMovementState.MovingOut ? 1 : 0;

        // Snaps to the exact target within 0.001, because applyInOutFadeMovement checks for
        // exactly 0 to finish moving in.
        if (MathExtensions.FloatEquals(modelControlFade, targetFade, 0.001f))
        {
            modelControlFade = targetFade;
            return;
        }

        modelControlFade = Mathf.SmoothDamp(modelControlFade, targetFade, ref fadeVelocity, 0.3f);
    }

    private void doItemMovement()
    {
        if (movementAllowed)
        {
            ItemSystem.SetItemsInteractable(true);

            if (PlatformHelper.IsDesktop)
            {
                // On desktop, item dragging is handled first. Its hover result then keeps the
                // scroll wheel from scaling the model while over an item.
                bool mouseOverItemThisFrame = ItemSystem.DoItemMovement();
                mouseOverItem = mouseOverItemThisFrame || hoveringOverWebItem;
            }

        }
        else
        {
            ItemSystem.SetItemsInteractable(false);
        }
    }
    

    // This function deals with movement, scale and rotation of model and items
    private void moveModelIfNotLocked()
    {
        // If model can not be moved, return
        if (movementState != ModelMovementState.CanMove) return;

        // Hotkey movement
        if (lockedMovementFromHotkey)
        {
            doHotkeyMovement();
            return;
        }

        // If movement is allowed and no item is touched, update model position, scale and rotation
        if (enableTransform && movementAllowed && !hoveringOverWebItem)
        {            
            // Normal movement
            if (PlatformHelper.IsDesktop && !mouseOverItem)
            {
                checkForRotateAndScale();
            }

            // Shenanigan fail safe
            float cappedScale = Mathf.Clamp(transform.localScale.x, ScaleAbsoluteLimit.Min, ScaleAbsoluteLimit.Max);
            // Z stays at 1 when doNotScaleZ is set, so only x and y follow the clamped scale.
            transform.localScale = new Vector3(cappedScale, cappedScale, doNotScaleZ ? 1 : cappedScale);

            
            // Compares against last frame's committed position to find a move by drag or gesture.
            if (currentPosition != transform.localPosition && !mouseOverItem && PlatformHelper.SupportsTwitch)
            {
                // Model transform was changed -> trigger cooldown on Twitch hotkeys
                SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance().CooldownRelevant_MainModelWasMoved();
            }

            // Set currentScale to current scale, currentPosition to current position, currentRotation to current rotation
            currentScale = transform.localScale;
            currentPosition = transform.localPosition;
            currentRotation = transform.localRotation;
        }
        else
        {
            // Otherwise, keep current position, scale and rotation from getting affected
            transform.localScale = currentScale;
            transform.localPosition = currentPosition;
            transform.localRotation = currentRotation;
        }
    }

    // Move to target position using a smooth damp
    private void doHotkeyMovement()
    {
        // Scroll input is fed in during the hotkey move so the smoothed delta has no stale value
        // to ease out of when scrolling resumes.
        smoothedScrollDelta = Input.mouseScrollDelta.y; // Do this to avoid scrolly behaviour

        // A tiny smooth time makes SmoothDamp reach the target in practically one step for instant
        // sets.
        float smoothDampTime = 2.938736e-39f;
        // SmoothDamp's smooth time is roughly the time to arrive, so it is scaled to 0.27 of the
        // requested fade. For example, a 1 s fade gives about 0.27.
        float maxFadeMult = currentMovementHotkeyFadeTime * 0.270f;

        float fadeValue = setPositionInstant ? smoothDampTime : maxFadeMult;

        currentPosition = Vector3.SmoothDamp(currentPosition, hotkeyTargetPosition, ref hotkeyTargetPositionVelocity, fadeValue);

        // Each axis is damped with SmoothDampAngle so wrapping past 360 takes the short way. For
        // example, moving from 350 to 10 goes through 0.
        Vector3 currentEulerAngle = currentRotation.eulerAngles;
        currentEulerAngle.x = Mathf.SmoothDampAngle(currentRotation.eulerAngles.x, hotkeyTargetAngle.x, ref hotkeyTargetAngleVelocity.x, fadeValue);
        currentEulerAngle.y = Mathf.SmoothDampAngle(currentRotation.eulerAngles.y, hotkeyTargetAngle.y, ref hotkeyTargetAngleVelocity.y, fadeValue);
        currentEulerAngle.z = Mathf.SmoothDampAngle(currentRotation.eulerAngles.z, hotkeyTargetAngle.z, ref hotkeyTargetAngleVelocity.z, fadeValue);
        currentRotation.eulerAngles = currentEulerAngle;

        currentScale = Vector3.SmoothDamp(currentScale, hotkeyTargetSize, ref hotkeyTargetSizeVelocity, fadeValue);

        // Apply rotation and scale
        transform.localScale = currentScale;
        transform.localPosition = currentPosition;
        transform.localRotation = currentRotation;
        // The scroll state is kept in sync so the next scroll continues from the hotkey result and
        // does not snap back.
        scaleStorage = transform.localScale.x;
        rotationStorage = transform.localEulerAngles.z;
    }

    // If model should be fading in from left or out
    private void applyInOutFadeMovement()
    {
        if (movementState == ModelMovementState.CanMove)
        {
            return;
        }

        if (movementState == ModelMovementState.MovingOut)
        {
            // Apply scale
            transform.localScale = (1 - modelControlFade) * currentScale + modelControlFade * sizeOut;

            // Apply position
            transform.localPosition = (1 - modelControlFade) * currentPosition + modelControlFade * positionOut;

            // Apply rotation
            transform.localRotation = Quaternion.Lerp(currentRotation, Quaternion.identity, modelControlFade);
        }
        else
        {
            // Apply scale
            transform.localScale = sizeIn;

            // Apply position
            transform.localPosition = modelControlFade * -positionOut + (1 - modelControlFade) * positionIn;

            // Apply rotation
            transform.localRotation = Quaternion.identity;

            // An exact comparison works because moveModelOutAndInWhenLoading snaps the fade to
            // exactly 0.
            if (modelControlFade == 0)
            {
                currentScale = transform.localScale;
                currentPosition = transform.localPosition;
                currentRotation = transform.localRotation;

                movementState = ModelMovementState.CanMove; // Done fading in

                // If remember scene setup, position is stored, and model was loaded on app startup
                // -> don't use model position, but old saved position
                bool rememberSceneSetup = ConfigManager.GetBool(ConfigManager.C_REMEMBER_SCENE_SETUP, false);
                // The saved position is restored only for a model that was loaded at startup with
                // remember scene setup on. Models loaded later start at the default position.
                if (vtsModel != null && rememberSceneSetup && vtsModel.ModelJSON.LoadedOnStartup)
                {
                    currentPosition = vtsModel.ModelJSON.SavedModelPosition.Position;
                    currentScale = vtsModel.ModelJSON.SavedModelPosition.Scale;
                    currentRotation = vtsModel.ModelJSON.SavedModelPosition.Rotation;

                    transform.localScale = currentScale;
                    transform.localPosition = currentPosition;
                    transform.localRotation = currentRotation;
                    scaleStorage = currentScale.x;
                    // Keeps the scroll state in line with the restored transform, or the next
                    // scroll frame would reset it to 1 and 0.
                    rotationStorage = currentRotation.QuaternionToEuler().z;

                    Debug.Log(LOG_TAG + " Setting old model position/scale/rotation: pos=" + currentPosition + " scale=" + scaleStorage + " rotation=" + rotationStorage);
                }
            }
        }
    }


    // Call to swap between locking model movement and allow movement
    public void ToggleTransformAllowed()
    {
        // The lock state is saved on each toggle, and LoadModelLockState reads it at start.
        enableTransform = !enableTransform;

        // Show info only if USE_INFO_PUSHDOWN is true, use info window otherwise
        bool USE_INFO_PUSHDOWN = true;
        string popup = enableTransform ? L.GetString("unlock_model_movement") : L.GetString("lock_model_movement");
        InfoPushdownType pushdownType = enableTransform ? InfoPushdownType.Default : InfoPushdownType.Default;
        if (USE_INFO_PUSHDOWN)
        {
            SingletonMonoBehaviour<InfoPushdown>.Instance().Push(pushdownType, popup, 0, 1.7f, false, "lock_model_pushdown_id", true);
        }
        else
        {
            InfoWindow.ShowInfo(popup, null, true, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
        }

        // Store whether transform is allowed in config
        if (enableTransform)
        {
            ConfigManager.SetBool(ConfigManager.C_MODEL_MOVEMENT_LOCK_STATUS, false);
            Debug.Log(LOG_TAG + " Unlocked model movement.");
        }
        else
        {
            ConfigManager.SetBool(ConfigManager.C_MODEL_MOVEMENT_LOCK_STATUS, true);
            Debug.Log(LOG_TAG + " Locked model movement.");
        }
    }

    public bool ModelMovementLocked()
    {
        return !enableTransform;
    }

    // Deals with mouse wheel scale and rotation
    private void checkForRotateAndScale()
    {
        // Cursor-centered scroll offsets are skipped during a touch gesture so the two position
        // changes do not fight.
        bool gesturedActive = modelTransformer.IsTransforming();

        // get scroll input
        float forwardDelta = Input.mouseScrollDelta.y;

       
        // precise value controls
        bool rotateControls = Input.GetKey(KeyCode.LeftControl);
        float slowScrollMultiplier = (Input.GetKey(KeyCode.LeftAlt)) ? .25f : 1f;
        
        // Ease out at big model scales
        float easeOutModelScaleFactor = scaleStorage.MapAndClamp(
            ScaleLimit.Min, ScaleLimit.Max / 2, 0.15f, 2.8f
        );

        // Smooths raw wheel notches over about 0.1 s so zoom and rotation glide and keep easing
        // briefly after the wheel stops.
        smoothedScrollDelta = Mathf.SmoothDamp(smoothedScrollDelta, forwardDelta, ref scrollVelocity, 0.100f); // Smooth
        forwardDelta = smoothedScrollDelta;

        // Fail safe: Do not let model get stuck
        transform.localEulerAngles = new Vector3(0, 0, rotationStorage);
        transform.localScale = new Vector3(scaleStorage, scaleStorage, 0);

        
        if (PlatformHelper.SupportsTwitch)
        {
            // The small threshold ignores the smoothing tail near zero.
            if (forwardDelta > 0.00001f || forwardDelta < -0.00001f)
            {
                // Model transform is happening -> trigger cooldown on Twitch hotkeys
                SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance().CooldownRelevant_MainModelWasMoved();
            }
        }
        
        // Rotation mode
        if (rotateControls || spinning)
        {
            // Rotation uses degrees per unit of delta. For example, one notch with speed 1 gives
            // about 3.1 degrees, eased over a few frames.
            forwardDelta *= 3.1f * slowScrollMultiplier;

            if (spinning)
            {
                // A fixed 4 per frame keeps spinning, and allowSpin multiplies it to 24.
                forwardDelta = 4.0f;
            }
            
            if (allowSpin)
            {
                forwardDelta *= 6.0f;
            }

            forwardDelta *= MouseScrollConfig.ScrollSpeedRotating.ClampBetween(0.05f, 10f);

            // Apply rotation
            rotationStorage += forwardDelta;
            transform.localEulerAngles += new Vector3(0, 0, forwardDelta);

            // Also rotate around mouse cursor?
            if (MouseScrollConfig.CenterCursorRotating && !gesturedActive && forwardDelta != 0)
            {
                // Rotation around mouse cursor using quaternions

                // Center
                Vector3 mousePosition = Input.mousePosition;
                // Projects the cursor at the model's own depth so the pivot lies on the model's
                // plane.
                Vector3 center = modelCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, transform.position.z));

                // Rotation
                Vector3 currentCenterVector = transform.position - center;
                Quaternion rotationAroundCenter = Quaternion.Euler(0, 0, forwardDelta);
                // Turning the offset from the pivot by the same angle makes the model orbit the
                // cursor, along with its own rotation.
                Vector3 newCenterVector = rotationAroundCenter * currentCenterVector;

                // Apply
                transform.position = center + newCenterVector;
            }
        }
        // Scale mode
        else
        {
            forwardDelta *= 0.075f * slowScrollMultiplier;
            forwardDelta *= easeOutModelScaleFactor;
            forwardDelta *= MouseScrollConfig.ScrollSpeedScaling.ClampBetween(0.05f, 10f);
            float prevXScale = scaleStorage;
            // The applied step is recomputed after clamping so the transform and cursor offset use
            // only what was actually gained. At the limit that becomes 0, and the offset is
            // skipped.
            scaleStorage += forwardDelta;
            scaleStorage = Mathf.Clamp(scaleStorage, ScaleLimit.Min, ScaleLimit.Max);
            forwardDelta = scaleStorage - prevXScale;

            transform.localScale += new Vector3(forwardDelta, forwardDelta, 0);

            // Also center at mouse cursor?
            if (MouseScrollConfig.CenterCursorScaling && !gesturedActive && forwardDelta != 0)
            {
                Vector3 mousePosition = Input.mousePosition;
                Vector3 posWorldspace = modelCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, transform.position.z));

                // scaling effect on OBJECT position and current position on life2d plane
                Vector3 deltaScaleDelta = new Vector3(forwardDelta, forwardDelta, 0);
                Vector3 distToObj = transform.position - posWorldspace;

                // Calculate offsets
                var offsets = new Vector3(
                    distToObj.x * deltaScaleDelta.x / (transform.localScale.x - forwardDelta),
                    distToObj.y * deltaScaleDelta.y / (transform.localScale.y - forwardDelta),
                    0f
                );

                // Apply offsets
                transform.position += offsets;

            }
        }
    }

    public ModelPosition GetCurrentModelPositionWorldSpace()
    {
        return new ModelPosition()
        {
            X = transform.position.x,
            Y = transform.position.y,
            Z = transform.localScale.x,
            Rotation = transform.localEulerAngles.z
        };
    }

    public ModelPosition GetCurrentModelPosition()
    {
        return new ModelPosition()
        {
            X = transform.localPosition.x,
            Y = transform.localPosition.y,
            Z = transform.localScale.x,
            Rotation = transform.localEulerAngles.z
        };
    }

    // Move, scale or rotate model
    public void SetPosition(ModelPosition newPosition, float fadeForSeconds)
    {
        // Kept between 0.001 and 2 s. Anything under 0.03 s counts as instant.
        fadeForSeconds = fadeForSeconds.ClampBetween(0.001f, 2.000f); // Because fade = 0 does cause errors with smoothDamp
        setPositionInstant = fadeForSeconds < 0.03f;

        // Trying to set position while still moving in/out -> Return
        if (movementState != ModelMovementState.CanMove && !setPositionInstant) return;

        // Did not give position?
        if (newPosition.Z <= 0.0001f)
        {
            Debug.LogWarning(LOG_TAG + " Could not set position: no position given or Z-position (distance) too close to zero.");
            return;
        }

        // Set position
        hotkeyTargetPosition = transform.localPosition;
        hotkeyTargetPosition.x = newPosition.X;
        hotkeyTargetPosition.y = newPosition.Y;
        

        // Set scale
        hotkeyTargetSize = transform.localScale;
        hotkeyTargetSize.x = newPosition.Z;
        hotkeyTargetSize.y = newPosition.Z;

        // Set rotation
        hotkeyTargetAngle = transform.localEulerAngles;
        hotkeyTargetAngle.z = newPosition.Rotation;

        // Set fade time
        if (setPositionInstant)
        {
            // Instant sets end any slide and apply the first step now, so the change is visible in
            // the same frame.
            movementState = ModelMovementState.CanMove; // Do not block changes
            doHotkeyMovement();
        }
        currentMovementHotkeyFadeTime = fadeForSeconds;

        // Set bool
        lockedMovementFromHotkey = true;

        // Unlock model movement after certain amount of time (fade time)
        CancelInvoke("hotkeyMovementOver");
        // The extra 0.555 s gives SmoothDamp time to settle before user input takes over again.
        Invoke("hotkeyMovementOver", fadeForSeconds + 0.555f);
    }

    // Function to call when model got moved using hotkeys (and is locked)
    private void hotkeyMovementOver()
    {
        // Saves right away so the hotkey result is not lost before the next save.
        SaveModelPositionRotationScale(); // Just to be safe
        lockedMovementFromHotkey = false;
    }

    // Returns a bool of whether mouse hovers UI or not, along with the amount of game objects hovered
    public System.Tuple<bool, int> CheckIfOnUI()
    {
        // Create the PointerEventData for the EventSystem
        PointerEventData ped = new PointerEventData(eventSystem);

        // Set required parameters, in this case, mouse position
        ped.position = Input.mousePosition;

        // Create list to receive all results
        List<RaycastResult> results = new List<RaycastResult>();

        // Raycast it
        raycaster.Raycast(ped, results);

        return new System.Tuple<bool, int>(results.Count > 0, results.Count);
    }

    // Called when loading a new model
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
        // A new model starts the scroll state from neutral, so the previous model's zoom and angle
        // are not carried over.
        scaleStorage = 1.0f;
        rotationStorage = 0.0f;
        smoothedScrollDelta = 0.0f;
    }

    private bool MovemenAllowed()
    {
        // Before all else: don't allow mouse model click/move/rotate if color picker is shown
        bool colorPickerFree = colorPickerBackground == null || !colorPickerBackground.IsColorPickerShown();

        // Move due to config window being active
        bool configWindowVisible = ConfigWindowController.IsConfigWindowVisible();

        // Move due to model select bar being visible
        bool modelSelectBarActive = !modelSelectionBar.IsModelSelectionBarVisible();

        // Move due to no popup window being active
        bool noPopupOpen = LeanWindow.NoWindowActive(LeanWindowType.NormalOnly);

        // Move due to config window being open, but movement not possibly blocked
        bool configWindowContingency = !configWindowVisible || (configWindowVisible && modelLockUnlock.ConfigModelMovementAllowed() && !uiDragActive && !CheckIfOnUI().Item1);

        // Move due to non blocking window hovered but no UI Event Sytem obj being hovered
        bool nonBlockingWindowContingency = LeanWindow.NoWindowActive(LeanWindowType.NonBlockingOnly)
            || !LeanWindow.NoWindowActive(LeanWindowType.NonBlockingOnly) && !(CheckIfOnUI().Item2 > 1); // more than one object -> scroller background being covered by window

        // Move because no UI slider objects being dragged/hovered
        bool noDragListElementBeingDragged = !ExpressionEditor.Dragging()
            && !MultiSelection.Dragging()
            && !WidgetController.WidgetIsDraggingOrBlockingCursor()
            && !EnhancedScroller.AnyDragging()
            && !LongListWidget.AnySliderDraggedInAnyLongListWidget()
            && !DragList.IsDragging()
            ;


        // Computed like the movement permission but ignoring the model bar, the color picker and
        // the config lock, so clickable sprites can still react.
        canClickAtPositionUINotInTheWay = (!configWindowVisible || (configWindowVisible && !uiDragActive && !CheckIfOnUI().Item1))
            && noPopupOpen
            && nonBlockingWindowContingency
            && noDragListElementBeingDragged
            ;
        if (canClickAtPositionUINotInTheWay != canClickAtPositionUINotInTheWay_LastFrame)
        {
            ClickableSprite.UIPointerStateChanged(canClickAtPositionUINotInTheWay);
        }
        canClickAtPositionUINotInTheWay_LastFrame = canClickAtPositionUINotInTheWay;

        return modelSelectBarActive && configWindowContingency && colorPickerFree && noPopupOpen && nonBlockingWindowContingency && noDragListElementBeingDragged;
    }

    public static bool CanClickAtPositionUINotInTheWay()
    {
        return canClickAtPositionUINotInTheWay;
    }

    // Function to return the current scale of the model
    public float GetCurrentScale()
    {
        return currentScale.x;
    }

    // Function to save current model pos (when dragging around model etc.)
    private void SaveModelPositionRotationScale()
    {
        // Skipped during the slide because the committed values are not the user's position then.
        if (vtsModel == null || movementState != ModelMovementState.CanMove) return;

        // If pos, scale or rotation changed: overwrite current vtsModel values
        if (Vector3.Distance(vtsModel.ModelJSON.SavedModelPosition.Position, currentPosition) > 0.0001f ||
            Vector2.Distance(vtsModel.ModelJSON.SavedModelPosition.Scale, currentScale) > 0.0001f ||
            Vector3.Distance(vtsModel.ModelJSON.SavedModelPosition.Rotation.QuaternionToEuler(), currentRotation.QuaternionToEuler()) > 0.0001f)
        {
            vtsModel.ModelJSON.SavedModelPosition.Position = currentPosition;
            vtsModel.ModelJSON.SavedModelPosition.Scale = currentScale;
            vtsModel.ModelJSON.SavedModelPosition.Rotation = currentRotation;
        }
    }

    // Called whenever transform gesture is started
    public void TransformGestureStarted(Gesture startedGesture)
    {
        // On Steam, on Desktop, if collaboration, request user to get front when dragging own model
        if (PlatformHelper.IsDesktop && PlatformHelper.SupportsSteam)
        {
            // Start collaboration zoom if own model (mouse held -> dragging gesture active)
            bool activeCollab = SingletonMonoBehaviour<CollabState>.Instance().IsActive();
            bool selfModel = MovemenAllowed()
                             && Input.GetMouseButton(0);
            if (activeCollab && selfModel)
            {
                // 0 is passed as the user id to bring to the front.
                MessageHandler_Order.SetUserToFront(0ul);
            }
        }
    }

    // Lol
    public static void Beta_activateSpinModel(bool spin)
    {
        Debug.Log(LOG_TAG + string.Format(" Wao!! Spinny! (state={0})", spin));
        allowSpin = spin;
    }

    // Call each lateupdate
    private void storePositionForVNet()
    {
        // Only updated while movement is allowed, so during a slide it keeps the last settled
        // values.
        if (PlatformHelper.SupportsSteam && vtsModel != null && movementState == ModelMovementState.CanMove)
        {
            Transform vtsModelT = vtsModel.transform;
            globalModelPosition.x = vtsModelT.position.x;
            globalModelPosition.y = vtsModelT.position.y;
            // The world-space equivalent of GetCurrentModelPositionWorldSpace, packed as x, y,
            // scale and z angle.
            globalModelPosition.z = vtsModelT.lossyScale.x;
            globalModelPosition.w = vtsModelT.eulerAngles.z;
        }
    }

    // Call to get last scale and rotation values
    public Vector4 GetGlobalModelPositionForVNet()
    {
        return globalModelPosition;
    }
}
