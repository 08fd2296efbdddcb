/*
 * Plays a short bob-and-fade hint on a UI element. StartAnimationNow resets the timer to zero.
 * Each Update then advances the timer, swings MovementTransform up and down around its placed
 * height on a sine wave, and raises, holds and fades the CanvasGroup alpha until the indicator
 * hides itself again. The timer field also serves as the on/off state: a negative value means
 * idle.
 */
using TMPro;
using UnityEngine;

public class DragIndicator : MonoBehaviour
{

    public const string LOG_TAG = "[DragIndicator]";

    public RectTransform MovementTransform;
    public CanvasGroup TransparencyCanvas;
    public TextMeshProUGUI DragText;

    /// <summary>
    /// Kept at -1 while idle; the guard below treats anything at or under -0.5 as idle.
    /// </summary>
    [SerializeField] float animationTime = -1f; // < 0 => not animating

    float initialPos = 15f;
    float upDownMovementPixels = 12.3718f; // in pixel

    void Awake()
    {
        if (this.MovementTransform == null || this.TransparencyCanvas == null || this.DragText == null)
        {
            Debug.LogError(LOG_TAG + " Invalid references for DragIndicator.");
            return;
        }

        // The element's placed y replaces the default of 15, so the swing is centred wherever the
        // layout put it.
        this.initialPos = MovementTransform.anchoredPosition.y;

        this.DragText.text = L.GetString("general_drag_m");

        this.StopAnimationAndSetInvisibleNow();
    }

    public void ChangeText(string newText)
    {
        if (this.DragText == null) return;
        this.DragText.text = newText == null ? string.Empty : newText;
    }

    public void StopAnimationAndSetInvisibleNow()
    {
        this.animationTime = -1;
        this.TransparencyCanvas.alpha = 0;
        this.TransparencyCanvas.blocksRaycasts = false;
        this.TransparencyCanvas.interactable = false;
    }

    public void StartAnimationNow()
    {
        this.StopAnimationAndSetInvisibleNow();
        this.animationTime = 0;
    }

    void Update()
    {
        this.animateDragIndicator();
    }

    private void animateDragIndicator()
    {
        if (animationTime <= -0.5f)
        {
            return;
        }

        if (this.animationTime >= 3.2f)
        {
            return;
        }

        this.animationTime += Time.deltaTime;


        float normalTime = animationTime;
        // At 1.31 half-cycles per second, one full up-and-down swing takes about 1.53 s, and the
        // offset stays within ±12.37 px of initialPos.
        float sineValue = Mathf.Sin(normalTime * Mathf.PI * 1.31f);
        float value = this.initialPos + (sineValue * this.upDownMovementPixels);

        MovementTransform.anchoredPosition = new Vector2(MovementTransform.anchoredPosition.x, value);

        if (animationTime <= 2.6f)
        {
            // Grows by 7.2 per second, so alpha passes 1 after about 0.14 s; the Clamp01 call
            // below keeps it in range.
            this.TransparencyCanvas.alpha = this.animationTime * 7.2f;
        }
        else if (animationTime <= 3.2f)
        {
            // Falls by 2.31 per second from full, reaching 0 about 0.43 s after the 2.6 s mark,
            // which is before the 3.2 s cut-off.
            this.TransparencyCanvas.alpha -= Time.deltaTime * 2.31f;
        }
        else
        {
            // Reached on the frame the timer first passes 3.2. Resetting the timer to -1 makes the
            // guards above skip all later frames.
            this.StopAnimationAndSetInvisibleNow();
        }

        this.TransparencyCanvas.alpha = this.TransparencyCanvas.alpha.Clamp01();
    }
}
