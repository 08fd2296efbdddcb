/*
 * Runs a draggable UI panel that fades in after setup, eases toward where it is dragged inside
 * margins of its parent, and fades out before destroying itself. Initialize must succeed with
 * valid start options first: it finds the main script on WidgetMainScriptObject, places and sizes
 * the panel and sets up its buttons. Each LateUpdate first moves the panel through fadeDrag, which
 * reads LeanDrag's target and clamps to bounds, then steps the alpha fade. DestroyInstance only
 * marks the widget deleted and fires callbacks; updateAlpha destroys the GameObject once alpha
 * reaches zero. All instances share one static WidgetController for clicks, front ordering and
 * deletion by ID.
 */
using EditorCools;
using Lean.Gui;
using InfoWindowNamespace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(UnityEngine.EventSystems.EventTrigger))]
[RequireComponent(typeof(Lean.Gui.LeanDrag))]
[RequireComponent(typeof(Lean.Gui.LeanHover))]
public class VTSWidget : MonoBehaviour
{
    const float FADE_IN_OUT_SPEED_SEC_MULTIPLIER = 6.5172f;

    private string widgetID = string.Empty;
    private VTSWidgetStartOptions widgetOptions;

    /// <summary>
    /// Pixels kept clear at the top and left (30) and at the bottom and right (210) when fadeDrag
    /// computes the drag bounds.
    /// </summary>
    const float margins_Top = 30;
    const float margins_Bottom = 30 + 180;

    /// <summary>
    /// First argument of every FadeVector2 built here for position easing, separate from the alpha
    /// fade time set in Initialize.
    /// </summary>
    const float fadeTime_Position = 0.08f;
    private float fadeTime_Alpha;

    private float widgetLifeTime = 0;

    RectTransform FadeTransform;
    RectTransform DragContainer;
    /// <summary>
    /// Holds (30, -30) until Initialize or SetPosPixel replaces it with one built at the widget's
    /// actual position.
    /// </summary>
    FadeVector2 fadedPos = new FadeVector2(fadeTime_Position, margins_Top, margins_Top * -1f);

    /// <summary>
    /// Static, so every widget shares the instance fetched in Start.
    /// </summary>
    static WidgetController widgetController;

    LeanDrag Drag;
    LeanHover Hover;
    CanvasGroup MainCanvasGroup;

    /// <summary>
    /// Set by DestroyInstance; switches updateAlpha from fading in to fading out.
    /// </summary>
    bool deleted = false;

    IVTSWidgetMainScript widgetMainScript;



    public GameObject WidgetMainScriptObject;

    public DragIndicator WidgetDragIndicator;

    public GameObject HelpButton;
    public GameObject CloseButton;

    public UnityEvent clicked;
    public UnityEvent dragStarted;
    public UnityEvent dragEnded;
    public UnityEvent hoverStarted;
    public UnityEvent hoverEnded;

    private void Awake()
    {
        Drag = GetComponent<LeanDrag>();
        Hover = GetComponent<LeanHover>();
        MainCanvasGroup = GetComponent<CanvasGroup>();
        FadeTransform = GetComponent<RectTransform>();
        // The parent's rect sets the drag bounds in fadeDrag, so the widget needs a parent with a
        // RectTransform.
        DragContainer = transform.parent.GetComponent<RectTransform>();

        // Make sure this works on Android as well where Pointer down event seems to not work.
        var trigger = new EventTrigger.Entry();
        trigger.eventID = EventTriggerType.PointerClick;
        trigger.callback.AddListener((data) =>
        {
            var pointerData = (PointerEventData)data;

            // A click is forwarded only while LeanDrag reports no drag in progress.
            if (Drag != null && !Drag.IsDragging())
            {
                Clicked(pointerData);
            }
        });



        // Appended to the existing list, so trigger entries already on the EventTrigger stay in
        // place.
        GetComponent<EventTrigger>().triggers.Add(trigger);

        deleted = false;

        // Starts invisible; updateAlpha raises alpha each frame until it reaches 1.
        MainCanvasGroup.alpha = 0;
    }

    private void Start()
    {
        widgetController = SingletonMonoBehaviour<WidgetController>.Instance();

        Drag.SetWidget(this);
        Hover.SetWidget(this);

        // Brings the newly loaded widget in front of the others through the shared controller.
        widgetController.WidgetLoadedForceBringToFront(this);
    }

    /// <summary>
    /// Returns false with a logged error when options are null or invalid, no main script object is
    /// set, or no component on it implements IVTSWidgetMainScript; the first matching component
    /// wins.
    /// </summary>
    public bool Initialize(VTSWidgetStartOptions startOptions)
    {
        if (startOptions == null || !startOptions.IsValid())
        {
            Debug.LogError("[WidgetController] Tried to load invalid widget.");
            return false;
        }

        if (WidgetMainScriptObject == null)
        {
            Debug.LogError("[WidgetController] Main widget script object not set. One script must implement IVTSWidgetMainScript interface.");
            return false;
        }

        // Find the widget script.
        var comps = WidgetMainScriptObject.GetComponents<MonoBehaviour>();

        foreach (var comp in comps)
        {
            var t = comp as IVTSWidgetMainScript;
            if (t != null)
            {
                widgetMainScript = t;
                break;
            }
        }

        if (widgetMainScript == null)
        {
            Debug.LogError("[WidgetController] No widget main script found in provided object.");
            return false;
        }

        this.widgetOptions = startOptions;

        if (startOptions.WidgetID == null)
        {
            this.widgetID = string.Empty;
        }
        else
        {
            this.widgetID = startOptions.WidgetID;
        }

        // Fade times at or below 0.0001 mean no fade; others are clamped to 0.1 to 3 seconds, so
        // the default 0.17 stays as it is.
        this.fadeTime_Alpha = startOptions.FadeTime <= 0.0001f ? 0.0f : MathExtensions.ClampBetween(startOptions.FadeTime, 0.1f, 3.0f);

        float posX = startOptions.InitialPosition.x;
        // Start options count Y downward; it is negated for the anchored position, so the default
        // (100, 100) lands at (100, -100). DestroyInstance flips it back when reporting the close
        // position.
        float posY = startOptions.InitialPosition.y * -1f;

        FadeTransform.anchoredPosition = new Vector2(posX, posY);

        // Rebuilding the fader at the new spot and forcing LeanDrag's end position to match keeps
        // the widget from easing over from its earlier position.
        this.fadedPos = new FadeVector2(fadeTime_Position, FadeTransform.anchoredPosition.x, FadeTransform.anchoredPosition.y);

        Drag.ForceSetDragEndPos_X( FadeTransform.anchoredPosition.x );
        Drag.ForceSetDragEndPos_Y( FadeTransform.anchoredPosition.y );

        // Both sides must exceed 0.1 pixels, so the default (-1, -1) keeps the prefab's size.
        if (startOptions.SizeOverridePixels.x > 0.1f && startOptions.SizeOverridePixels.y > 0.1f)
        {
            FadeTransform.sizeDelta = startOptions.SizeOverridePixels;
        }

        if (!startOptions.AllowDragging)
        {
            Drag.enabled = false;
        }

        if (startOptions.Show_DragIndicator && WidgetDragIndicator != null)
        {
            // The drag indicator animation is skipped on smartphones even when requested.
            if (!PlatformHelper.IsSmartphone)
            {
                WidgetDragIndicator.StartAnimationNow();
            }
        }

        if (CloseButton != null)
        {
            CloseButton.SetActive(startOptions.Show_CloseButton);
        }

        if (HelpButton != null)
        {
            HelpButton.SetActive(startOptions.Show_HelpButton);
        }

        // The main script learns of the load before Callback_WidgetInitialized fires.
        widgetMainScript.WidgetLoadStarted(startOptions);

        widgetOptions.Callback_WidgetInitialized?.Invoke(this);

        return true;
    }

    public void DestroyTemplate()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Input is turned off and any drag cancelled at once, but the GameObject stays until
    /// updateAlpha has faded it to zero. The reported position is the fade target rather than the
    /// eased current position, with Y negated back to the start-options convention.
    /// </summary>
    public void DestroyInstance()
    {
        deleted = true;

        MainCanvasGroup.interactable = false;
        MainCanvasGroup.blocksRaycasts = false;
        Drag.CancelIfDragging();

        // Widget center position.
        // Y coordinate flip here used to match the current one in VTubeStudio.
        Vector2 widgetCloseCenterPos = this.fadedPos.Target;
        widgetCloseCenterPos.y = widgetCloseCenterPos.y * -1f;

        widgetOptions.Callback_WidgetClosed?.Invoke(this, widgetCloseCenterPos);
        widgetMainScript.WidgetUnloadStarted();
    }

    public string GetWidgetID()
    {
        return this.widgetID;
    }

    /// <summary>
    /// Alpha moves by deltaTime / fadeTime_Alpha each frame, so a 0.17 s fade at 60 fps steps about
    /// 0.098 per frame and takes about 11 frames. With no fade time it jumps to 1 or 0 in one
    /// frame; a live, fully shown widget returns early.
    /// </summary>
    private void updateAlpha()
    {
        if (!deleted && MainCanvasGroup.alpha >= 1.0f) { return; }

        if (deleted)
        {
            MainCanvasGroup.alpha = fadeTime_Alpha <= 0.0001f ?
             0.0f
            : MathExtensions.Clamp01(MainCanvasGroup.alpha - (Time.deltaTime * (1.0f / fadeTime_Alpha)));

            if (MainCanvasGroup.alpha <= 0.00001f)
            {
                // The main script is told before Destroy; Unity removes the object at the end of
                // the frame.
                widgetMainScript.WidgetFadedOutWillDeleteWidgetNow();
                Destroy(this.gameObject);
            }
        }
        else
        {
            MainCanvasGroup.alpha = fadeTime_Alpha <= 0.0001f ?
             1.0f
            : MathExtensions.Clamp01(MainCanvasGroup.alpha + (Time.deltaTime * (1.0f / fadeTime_Alpha)));
        }
    }

    public IVTSWidgetMainScript GetMainScript()
    {
        // Returns null with a logged error until Initialize has succeeded.
        if (WidgetMainScriptObject == null || widgetMainScript == null)
        {
            Debug.LogError("[WidgetController] Tried to access widget main script but that script is NULL.");
            return null;
        }

        return widgetMainScript;
    }

    void Update()
    {
        widgetLifeTime += Time.deltaTime;
    }

    void LateUpdate()
    {
        // Position is eased and clamped before the alpha step, which may destroy the object.
        fadeDrag();
        updateAlpha();
    }

    public void DragStartedStopped(bool started)
    {
        if (started)
        {
            dragStarted?.Invoke();
        }
        else
        {
            dragEnded?.Invoke();
        }
    }

    public void HoverStartedStopped(bool started)
    {
        if (started)
        {
            hoverStarted?.Invoke();
        }
        else
        {
            hoverEnded?.Invoke();
        }
    }

    public void Clicked(PointerEventData pointerData)
    {
        // Uses the static controller set in Start, then raises the clicked event.
        widgetController.WidgetClicked(this, pointerData);
        clicked?.Invoke();
    }

    public void ClickedClose()
    {
        // Does nothing before Initialize; otherwise the close callback runs before the controller
        // deletes the widget by its ID.
        if (widgetOptions == null) { return; }

        widgetOptions.Callback_CloseButton?.Invoke(this);
        widgetController.DeleteWidget(this.widgetID);
    }

    public void ClickedInfo()
    {
        if (widgetOptions == null) { return; }

        // Help text that is only whitespace counts as absent, and the URL is passed only when it
        // is non-blank, otherwise null. Callback_HelpButton fires whether or not a window was
        // shown.
        bool _hasHelpWindow = widgetOptions.Text_HelpWindow != null && !StringHelper.IsNullOrEmptyOrWhitespace(widgetOptions.Text_HelpWindow);
        bool _hasHelpWindowURL = widgetOptions.URL_HelpWindow != null && !StringHelper.IsNullOrEmptyOrWhitespace(widgetOptions.URL_HelpWindow);

        if ( _hasHelpWindow )
        {
            InfoWindow.Instance().ShowInfo(
                widgetOptions.Text_HelpWindow, _hasHelpWindowURL ? widgetOptions.URL_HelpWindow : null);
        }

        widgetOptions.Callback_HelpButton?.Invoke(this);
    }

    /// <summary>
    /// Recomputes the bounds every frame from the parent rect, so resizing the container moves
    /// them: with a 1920×1080 parent X runs from 30 to 1710 and Y from -870 to -30.
    /// </summary>
    private void fadeDrag()
    {
        Drag.HorizontalMin = margins_Top;
        Drag.HorizontalMax = DragContainer.rect.width * 1f - margins_Bottom;

        Drag.VerticalMin = DragContainer.rect.height * -1f + margins_Bottom;
        Drag.VerticalMax = -margins_Top;

        Vector2 targetPos = Drag.DragTargetPos();
        // The fader eases toward LeanDrag's target each frame.
        fadedPos.Target = targetPos;
        fadedPos.Update();

        // Bounds are checked against the position applied on the previous call; an axis outside
        // them is snapped to its bound in both the fader and LeanDrag, so dragging resumes from
        // there.
        if (FadeTransform.anchoredPosition.x > Drag.HorizontalMax) 
        {
            fadedPos.Value.x = Drag.HorizontalMax;
            Drag.ForceSetDragEndPos_X(Drag.HorizontalMax);
        }
        else if (FadeTransform.anchoredPosition.x < Drag.HorizontalMin)
        {
            fadedPos.Value.x = Drag.HorizontalMin;
            Drag.ForceSetDragEndPos_X(Drag.HorizontalMin);
        }

        if (FadeTransform.anchoredPosition.y < Drag.VerticalMin)
        {
            fadedPos.Value.y = Drag.VerticalMin;
            Drag.ForceSetDragEndPos_Y(Drag.VerticalMin);
        }
        else if (FadeTransform.anchoredPosition.y > Drag.VerticalMax)
        {
            fadedPos.Value.y = Drag.VerticalMax;
            Drag.ForceSetDragEndPos_Y(Drag.VerticalMax);
        }

        FadeTransform.anchoredPosition = fadedPos.Value;
    }

    [EditorCools.Button]
    /// <summary>
    /// Just to set to some other pos.
    /// </summary>
    public void SetPos_TEST_1()
    {
        // Does nothing outside play mode, since fadeDrag needs the components cached in Awake.
        if (!Application.isPlaying) { return; }

        SetPosPixel(400, -700);
    }

    [EditorCools.Button]
    /// <summary>
    /// Just to set to some other pos.
    /// </summary>
    public void SetPos_TEST_2()
    {
        if (!Application.isPlaying) { return; }

        SetPosPixel(100_000, 100_000);
    }


    /// <summary>
    /// Takes anchored coordinates with Y already negative downward, unlike InitialPosition.
    /// fadeDrag runs first so the bounds match the current parent size; the new position is then
    /// applied without easing and clamped at once, so (100000, 100000) in a 1920×1080 parent ends
    /// at (1710, -30).
    /// </summary>
    public void SetPosPixel(int newX, int newY)
    {
        // Force update for current stuff to clip correctly in new frame stuff.
        fadeDrag();

        FadeTransform.anchoredPosition = new Vector2(newX, newY);
        this.fadedPos = new FadeVector2(fadeTime_Position, FadeTransform.anchoredPosition.x, FadeTransform.anchoredPosition.y);

        Drag.ForceSetDragEndPos_X(FadeTransform.anchoredPosition.x);
        Drag.ForceSetDragEndPos_Y(FadeTransform.anchoredPosition.y);

        if (FadeTransform.anchoredPosition.x > Drag.HorizontalMax)
        {
            fadedPos.Value.x = Drag.HorizontalMax;
            Drag.ForceSetDragEndPos_X(Drag.HorizontalMax);
        }
        else if (FadeTransform.anchoredPosition.x < Drag.HorizontalMin)
        {
            fadedPos.Value.x = Drag.HorizontalMin;
            Drag.ForceSetDragEndPos_X(Drag.HorizontalMin);
        }

        if (FadeTransform.anchoredPosition.y < Drag.VerticalMin)
        {
            fadedPos.Value.y = Drag.VerticalMin;
            Drag.ForceSetDragEndPos_Y(Drag.VerticalMin);
        }
        else if (FadeTransform.anchoredPosition.y > Drag.VerticalMax)
        {
            fadedPos.Value.y = Drag.VerticalMax;
            Drag.ForceSetDragEndPos_Y(Drag.VerticalMax);
        }

        FadeTransform.anchoredPosition = fadedPos.Value;
    }
}
