/*
 * Fits a window's RectTransform to its parent on desktop. It insets both sides by sideOffset, then
 * caps the width at sizeLimit. SetAutoScaleWindow must run before UpdateScale.
 */
using UnityEngine;

public class AutoScaleWindow : MonoBehaviour
{
    private const int DEFAULT_SIDE_OFFSET = 70;
    private const int DEFAULT_SIZE_LIMIT = 1900;

    private int sideOffset;
    private int sizeLimit;
    private RectTransform windowTransform;
    private bool doAutoScale;

    public void SetAutoScaleWindow(RectTransform windowTransform, int sideOffset = DEFAULT_SIDE_OFFSET, int sizeLimit = DEFAULT_SIZE_LIMIT)
    {
        this.windowTransform = windowTransform;
        this.sideOffset = sideOffset;
        this.sizeLimit = sizeLimit;

        // On other platforms doAutoScale keeps its earlier value, false by default, so UpdateScale
        // does nothing.
        if (PlatformHelper.IsDesktop)
        {
            doAutoScale = true;
        }
    }

    public void UpdateScale()
    {
        if (this.doAutoScale)
        {
            // Set sides accordingly
            this.windowTransform.SetRight(this.sideOffset);
            this.windowTransform.SetLeft(this.sideOffset);

            // See if width constrains exceed size limit
            if (this.windowTransform.rect.width > this.sizeLimit)
            {
                // Set width equal to size limit
                this.windowTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.sizeLimit);
            }
        }
    }

    public void SetWindowScalingActive(bool activeState)
    {
        if (activeState)
        {
            // Turning scaling back on still works only on desktop.
            this.doAutoScale = PlatformHelper.IsDesktop;
        }
        else
        {
            this.doAutoScale = false;
        }
    }
}
