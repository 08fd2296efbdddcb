using UnityEngine;

/* Why we need to do this:
    A renderer currently has two options, sprites and textures. The issue is, the sprites kinda mostly fit. Unfortunately,
    our emotes often have neighbors, so that adjacent texels bleed into them when resized. Since our emotes do have texture filtering
    for resizing, this is a problem. So, textures are the "perfect" solution, but sprites have ways to prevent this.
    
*/


public class CachedImageViewSprite : MonoBehaviour
{
    public SpriteRenderer TargetRenderer; // Our sprite renderer component to use

    private CachedImageNormalOrAnimated currentImage;
    private float time;

    /// <summary>
    /// Restarts playback at the first frame for every new image. A null or invalid image clears the
    /// renderer's sprite so nothing stale stays on screen.
    /// </summary>
    public void SetImage(CachedImageNormalOrAnimated image)
    {
        currentImage = image;
        time = 0f;

        if (currentImage == null || !currentImage.valid)
        {
            if (TargetRenderer != null)
            {
                TargetRenderer.sprite = null;
            }
            return;
        }

        if (TargetRenderer != null)
        {
            TargetRenderer.sprite = currentImage.GetForTime(0f);
        }
    }

    public void Clear()
    {
        SetImage(null);
    }

    public bool HasImage
    {
        get { return currentImage != null && currentImage.valid; }
    }

    /// <summary>
    /// Still images keep the sprite set in SetImage. Only valid animated images advance time here.
    /// </summary>
    void Update()
    {
        if (currentImage == null || !currentImage.valid || !currentImage.animated || TargetRenderer == null)
        {
            return;
        }

        time += Time.deltaTime;
        Sprite sprite = currentImage.GetForTime(time);

        // Assigns only when the frame for the current time differs from the one already shown.
        if (TargetRenderer.sprite != sprite)
        {
            TargetRenderer.sprite = sprite;
        }
    }
}
