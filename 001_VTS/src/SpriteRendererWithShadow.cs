/*
 * Keeps a drop shadow in step with a main sprite. Both renderers show the same sprite, and the
 * shadow sits one sorting order below the main sprite, offset by the stored distance times a
 * multiplier. Awake reads the starting offset from where the shadow was placed. Every later change
 * of offset, multiplier or shadow color re-runs one check that switches the shadow renderer off
 * when it would not be visible.
 */
using UnityEngine;

public class SpriteRendererWithShadow : MonoBehaviour
{
    public string NameID = "";

    public SpriteRenderer MainRenderer;
    public SpriteRenderer ShadowRenderer;

    public float ShadowDistanceX, ShadowDistanceY;

    /// <summary>
    /// Scales the stored distance without overwriting it, so a later multiplier change can bring
    /// back the full offset.
    /// </summary>
    private float shadowPosMultiplier = 1.0f;
    private float shadowOpacity = 0.7f;

    public TwitchEmoteAnimation EmoteAnimation;

    [SerializeField] private Sprite currentSprite;

    private void updateShadowDistance(float newDistanceX, float newDistanceY)
    {
        ShadowDistanceX = newDistanceX;
        ShadowDistanceY = newDistanceY;
        // Z is kept from the current position, so only X and Y follow the distance; for example,
        // distance (0.1, -0.2) with multiplier 0.5 gives local position (0.05, -0.1).
        ShadowRenderer.transform.localPosition = new Vector3(newDistanceX * shadowPosMultiplier, newDistanceY * shadowPosMultiplier, ShadowRenderer.transform.localPosition.z);
        checkIfShadowRendererCanBeDisabled();

        if (EmoteAnimation != null)
        {
            // Hands the emote animation the shadow's new resting offset whenever the offset or
            // multiplier changes.
            EmoteAnimation.UpdateInitialShadowPosition(ShadowRenderer.transform.localPosition);
        }
    }

    public void UpdateShadowDistanceMultiplier(float newMultiplier)
    {
        shadowPosMultiplier = newMultiplier;
        updateShadowDistance(ShadowDistanceX, ShadowDistanceY);
    }

    public void SetName(string newName)
    {
        NameID = newName;
    }

    public void UpdateSprite(Sprite newSprite)
    {
        currentSprite = newSprite;
        MainRenderer.sprite = newSprite;
        ShadowRenderer.sprite = newSprite;

        // A null sprite deactivates both renderer objects instead of leaving them active with no
        // sprite.
        bool enabled = newSprite != null;
        MainRenderer.gameObject.SetActive(enabled);
        ShadowRenderer.gameObject.SetActive(enabled);
    }

    void Awake()
    {
        int mainRenderOrder = MainRenderer.sortingOrder;
        // Sorting one step below the main renderer keeps the shadow drawn behind the sprite.
        ShadowRenderer.sortingOrder = mainRenderOrder - 1;

        ShadowDistanceX = ShadowRenderer.transform.localPosition.x;
        ShadowDistanceY = ShadowRenderer.transform.localPosition.y;

        updateShadowDistance(ShadowDistanceX, ShadowDistanceY);

        currentSprite = MainRenderer.sprite;
    }

    public void SetShadowColor(Color shadowColor)
    {
        // Only the alpha is remembered for the visibility check, so an alpha of 0 turns the shadow
        // renderer off.
        shadowOpacity = shadowColor.a;

        if (ShadowRenderer != null)
        {
            ShadowRenderer.color = shadowColor;
        }

        checkIfShadowRendererCanBeDisabled();
    }

    private void checkIfShadowRendererCanBeDisabled()
    {
        //If distance is zero or opacity is zero, disable Shadow renderer
        if (shadowOpacity <= 0.00001f || ((Mathf.Abs(ShadowDistanceX * shadowPosMultiplier) <= 0.00001f) && (Mathf.Abs(ShadowDistanceY * shadowPosMultiplier) <= 0.00001f)))
        {
            // Values within 0.00001 of zero count as zero, so a multiplier of 0 with any distance,
            // or an alpha of 0.000005, both disable the shadow renderer.
            ShadowRenderer.enabled = false;
            return;
        }

        //Otherwise enable it
        ShadowRenderer.enabled = true;
    }
}
