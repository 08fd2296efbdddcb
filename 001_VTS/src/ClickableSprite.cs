/*
 * Turns a sprite with a collider into a button that raises UnityEvents for press, release, click
 * and hover. Unity's mouse messages set the raw sprite-hover flag, and each change goes through
 * hoverStateUpdated, which combines it with the UI-blocking flag and the interactable flag into
 * one effective hover state. Hover start and end events fire only on transitions of that combined
 * state. A static registry filled in Awake lets UIPointerStateChanged push the UI-blocking state
 * to every registered enabled instance. Colour, alpha and on/off helpers drive up to three
 * optional renderers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ClickableSprite : MonoBehaviour
{
    [SerializeField]
    bool mouseHovering_Sprite = false; //Is the mouse touching the sprite
    [SerializeField]
    bool mouseHovering = false; //Also make sure the mouse is not behind UI, to make this a proper hover state that can be checked
    [SerializeField]
    bool mouseHovering_LastFrame = false; //Used to detect Mouse Entered and Exit events

    bool uiIsBlockingPointer = false;

    public SpriteRenderer MainSpriteRenderer = null;
    public SpriteRenderer OffSpriteRenderer = null;
    public SpriteRenderer SecondarySpriteRenderer = null;

    public string ButtonInfo = null;

    public UnityEvent<ClickableSprite> SpriteClicked = null;
    public UnityEvent<ClickableSprite> SpriteMouseDown = null;
    public UnityEvent<ClickableSprite> SpriteMouseUp = null;

    public UnityEvent<ClickableSprite> SpriteHoverStarted = null;
    public UnityEvent<ClickableSprite> SpriteHoverEnded = null;
    public UnityEvent<ClickableSprite> SpriteHoveringThisFrame = null; //while it is hovered

    /// <summary>
    /// Shared by all instances; entries are added in Awake and removed in OnDestroy, so the static
    /// broadcast can reach each live instance.
    /// </summary>
    private static List<ClickableSprite> allClickableSprites = new List<ClickableSprite>();
    void Awake()
    {
        if (!allClickableSprites.Contains(this))
        {
            allClickableSprites.Add(this);
        }
    }

    void OnDestroy()
    {
        if (allClickableSprites.Contains(this))
        {
            allClickableSprites.Remove(this);
        }
    }

    private void OnMouseDown()
    {
        // Press is reported only when the effective hover is true, so presses behind UI or on a
        // non-interactable sprite are ignored.
        if (mouseHovering)
        {
            SpriteMouseDown?.Invoke(this);
        }
    }

    private void OnMouseUp()
    {
        // Release is always reported, but a click needs the effective hover to still be true at
        // release time.
        SpriteMouseUp.Invoke(this);
        if (mouseHovering)
        {
            OnMouseClicked();
        }
    }

    void OnMouseClicked()
    {
        SpriteClicked?.Invoke(this);
    }

    void OnMouseEnter()
    {
        mouseHovering_Sprite = true;
        hoverStateUpdated();
    }
    void OnMouseExit()
    {
        mouseHovering_Sprite = false;
        hoverStateUpdated();
    }

    void OnMouseOver()
    {
        // The per-frame hover event is suppressed while UI blocks the pointer or the sprite is not
        // interactable.
        if (!mouseHovering) { return; }

        if (SpriteHoveringThisFrame != null)
        {
            SpriteHoveringThisFrame.Invoke(this);
        }
    }

    public void UIGotInTheWay(bool uiIsInTheWay)
    {
        uiIsBlockingPointer = uiIsInTheWay;
        hoverStateUpdated();
    }

    /// <summary>
    /// Part of the effective hover state; changed through SetInteractable so hover edges are
    /// re-evaluated.
    /// </summary>
    bool interactable = true;
    void hoverStateUpdated()
    {
        // Example: pointer over the sprite, UI not blocking and interactable gives true; if UI
        // then covers it, UIGotInTheWay makes this false and SpriteHoverEnded fires once.
        mouseHovering = !uiIsBlockingPointer && mouseHovering_Sprite && interactable;

        bool hoverStarted = mouseHovering && !mouseHovering_LastFrame;
        bool hoverStopped = !mouseHovering && mouseHovering_LastFrame;

        if (hoverStarted)
        {
            SpriteHoverStarted?.Invoke(this);
        }
        if (hoverStopped)
        {
            SpriteHoverEnded?.Invoke(this);
        }

        // Stored so the next call detects only transitions; repeated calls with unchanged inputs
        // fire no events.
        mouseHovering_LastFrame = mouseHovering;
    }

    public bool IsHovering()
    {
        return mouseHovering;
    }

    public static void UIPointerStateChanged(bool canClickAtPositionUINotInTheWay)
    {
        // The flag is inverted before forwarding: true means UI is clear, so each instance gets
        // uiIsInTheWay false. Null or disabled entries are skipped and keep their previous
        // blocking flag.
        foreach (var item in allClickableSprites)
        {
            if (item != null && item.enabled)
            {
                item.UIGotInTheWay(!canClickAtPositionUINotInTheWay);
            }
        }
    }

    public void SetScale(Vector2 newScale)
    {
        this.transform.localScale = newScale;
    }

    public void SetColor(Color newColor)
    {
        if (MainSpriteRenderer != null)
        {
            MainSpriteRenderer.color = newColor;
        }
        if (OffSpriteRenderer != null)
        {
            OffSpriteRenderer.color = newColor;
        }
        if (SecondarySpriteRenderer != null)
        {
            SecondarySpriteRenderer.color = newColor;
        }
    }

    public void SetAlpha(float newAlpha)
    {
        newAlpha = MathExtensions.Clamp01(newAlpha);
        // Only alpha is replaced; each renderer keeps its own RGB.
        if (MainSpriteRenderer != null)
        {
            Color color = MainSpriteRenderer.color;
            color.a = newAlpha;
            MainSpriteRenderer.color = color;
        }
        if (OffSpriteRenderer != null)
        {
            Color color = OffSpriteRenderer.color;
            color.a = newAlpha;
            OffSpriteRenderer.color = color;
        }
        if (SecondarySpriteRenderer != null)
        {
            Color color = SecondarySpriteRenderer.color;
            color.a = newAlpha;
            SecondarySpriteRenderer.color = color;
        }
    }

    public void SetInteractable(bool newInteractable)
    {
        // Only a real change re-runs the hover logic, so setting the same value triggers no hover
        // update.
        bool changed = interactable != newInteractable;
        interactable = newInteractable;
        if (changed)
        {
            hoverStateUpdated();
        }
    }

    public string GetButtonInfo()
    {
        // Callers get an empty string rather than null when ButtonInfo is unset.
        if (ButtonInfo != null)
        {
            return ButtonInfo;
        }
        return string.Empty;
    }

    public void SetOnOff(bool on)
    {
        // When on, the main renderer shows and the off and secondary renderers hide; when off, the
        // off renderer replaces the main one if assigned, otherwise the main stays visible, and
        // the secondary shows.
        if (SecondarySpriteRenderer != null)
        {
            SecondarySpriteRenderer.enabled = !on;
        }
        if (OffSpriteRenderer != null && !on)
        {
            MainSpriteRenderer.enabled = false;
            OffSpriteRenderer.enabled = true;
        }
        else
        {
            MainSpriteRenderer.enabled = true;
            if (OffSpriteRenderer != null)
            {
                OffSpriteRenderer.enabled = false;
            }
        }
    }
}
