/*
 * Shows a preview image beside a selection-menu entry, pulling its texture, scale and maximum
 * opacity each frame from a callback in the entry's data. Initialize binds the entry, its data and
 * a container rect. LateUpdate then refreshes the texture before the alpha, because the alpha step
 * reads the texture just set. The bubble stays hidden while the entry is filtered or inactive, and
 * fades out near the top or bottom of the container.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public class PreviewBubble : MonoBehaviour
{
    private const string LOG_TAG = "[TexturePreviewBubble]";
    private const float FADE_MARGIN_PERCENT = 0.1f;

    public CanvasGroup BubbleMainCanvas = default;
    public RawImage ImagePreview = default;
    public Texture2D TextureNotFound = default;
    public RectTransform OwnTransform = default;
    /// <summary>
    /// The maximum alpha that this preview image will fade to (from 0.0f to 1.0f)
    /// </summary>
    private float currentMaxAlpha = 1f;
    private RectTransform ContainerTransform = default;
    private MultiSelectionItem representedItem = null;
    private MultiSelectionItemData representedData = null;
    private Func<(Texture2D Texture, float AdditionScale, bool IsValid, float GivenMaxAlpha)> texturePullFunction = null;
    /// <summary>
    /// True after an update in which the entry was not filtered; the bubble needs two such updates
    /// in a row, so it stays hidden for one frame after unfiltering or after Initialize.
    /// </summary>
    private bool notFilteredLastFrame = false;
    /// <summary>
    /// Whether this item is bound to a <see cref="MultiSelectionItem"/> from a MultiItemMenu.
    /// </summary>
    private bool itemInitialized = false;

    #region Item Initializer

    private void Awake()
    {

    }

    public void Initialize(MultiSelectionItem item, GameObject container, MultiSelectionItemData data)
    {
        // On bad input itemInitialized stays false, so LateUpdate never reaches the unset fields.
        if (item == null || container == null || data == null || data.TexturePreviewCallback == null)
        {
            Debug.LogError($"{LOG_TAG} Invalid arguments for initializing PreviewBubble.");
            return;
        }

        representedItem = item;
        representedData = data;
        texturePullFunction = representedData.TexturePreviewCallback;
        ContainerTransform = container.GetComponent<RectTransform>();
        notFilteredLastFrame = false;
        updateAlphaAndTexture(); // this call must be after the texture pull function callback is initialized
        itemInitialized = true;
    }
    #endregion

    #region Update Item Stats

    private void LateUpdate()
    {
        if (!itemInitialized)
            return;

        updateAlphaAndTexture();
    }

    private void updateAlphaAndTexture()
    {
        updateTexture();
        updateAlpha();
    }

    private void updateTexture()
    {
        (Texture2D Texture, float AdditionScale, bool IsValid, float GivenMaxAlpha)? callbackResult = texturePullFunction?.Invoke();
        // With no callback the texture is cleared, which makes updateAlpha hide the bubble.
        if (!callbackResult.HasValue)
        {
            ImagePreview.texture = null;
            return;
        }

        (Texture2D tempTexture, float additionScale, bool isValidPull, float maxAlpha) = callbackResult.Value;

        currentMaxAlpha = maxAlpha.ClampBetween(0f, 1f);
        // Keeps the scale between 0.5 and 2, so a requested 3 becomes 2.
        float newScaleOfGameObject = Mathf.Clamp(additionScale, 0.5f, 2f);

        if (OwnTransform.localScale.x != newScaleOfGameObject)
        {
            OwnTransform.localScale = new Vector3(newScaleOfGameObject, newScaleOfGameObject, 1f);
        }

        // A failed pull shows the fallback texture instead of leaving the old one.
        Texture2D newTextureToApply = isValidPull ? tempTexture : TextureNotFound;
        if (newTextureToApply != ImagePreview.texture)
        {
            ImagePreview.texture = newTextureToApply;
        }
    }

    private void updateAlpha()
    {
        bool isFiltered = representedItem.GetFiltered() || representedItem.gameObject.activeInHierarchy == false;
        bool showOffsetBubble = (representedData.CurrentlyOn || representedData.SelectionRequestType == MultiSelectionRequestUIEntryType.GenericButton) && isFiltered == false && notFilteredLastFrame && ImagePreview.texture != null;
        notFilteredLastFrame = isFiltered == false;
        if (!showOffsetBubble)
        {
            BubbleMainCanvas.alpha = 0f;
            return;
        }

        float rectHeight = ContainerTransform.rect.height;

        // Height of the bubble's pivot as a fraction of the container, 0 at its bottom edge and 1
        // at its top.
        float relativeBubblePosition = (ContainerTransform.InverseTransformPoint(OwnTransform.position).y - ContainerTransform.rect.yMin) / rectHeight;

        float minDistanceToEdge = Mathf.Min(relativeBubblePosition, 1f - relativeBubblePosition);

        // Fades across the outer tenth of each edge: at 0.05 the ratio is 0.05 / 0.1 = 0.5, giving
        // half of currentMaxAlpha; at 0.5 it clamps to 1; outside the container it clamps to 0.
        BubbleMainCanvas.alpha = currentMaxAlpha * Mathf.Clamp01(minDistanceToEdge / FADE_MARGIN_PERCENT);
    }
    #endregion
}
