/*
 * On desktop platforms only, this stretches and shifts the overlay's rect at startup. It then
 * either swaps in the desktop texture or hides the image with transparent white. On other
 * platforms the overlay stays as authored.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlatformDependantTintOverlay : MonoBehaviour
{
    public Texture desktopTintTexture;

    public void Start()
    {
        if(PlatformHelper.IsDesktop)
        {
            RectTransform mainRect = (RectTransform)transform;

            Vector2 oldAnchorMin = mainRect.anchorMin;
            // Only x is changed here and below, so the vertical anchor, position and height keep
            // their authored values.
            oldAnchorMin.x = 1f;
            mainRect.anchorMin = oldAnchorMin;

            Vector2 oldPos = mainRect.anchoredPosition;
            oldPos.x = -900f;
            mainRect.anchoredPosition = oldPos;

            mainRect.sizeDelta = new Vector2(2100f, mainRect.sizeDelta.y);

            RawImage img = GetComponent<RawImage>();
            if(desktopTintTexture != null)
            {
                img.texture = desktopTintTexture;
            }
            else
            {
                img.color = Colors.Color.TransparentWhite;
            }
        }
    }
}
