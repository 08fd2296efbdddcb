using TMPro;
using UnityEngine;

public class MouseInput : MonoBehaviour
{
    public SpecialParameters specialParams;

    private Vector2Int xMinMax, yMinMax;
    private float xSpan, ySpan;
    private float xPercent, yPercent;

    public Animator MousePosAnimator;

    public TextMeshProUGUI XValueText;
    public TextMeshProUGUI YValueText;

    public TextMeshProUGUI XRawInputText;
    public TextMeshProUGUI YRawInputText;

    bool mouseInputUIIsShowing; // will only update this text if is showing, but keep seed and reset in case they turn it on
    bool initialized;

    public void Activate()
    {
        mouseInputUIIsShowing = true;
    }

    public void Deactivate()
    {
        mouseInputUIIsShowing = false;
    }

    /// <summary>
    /// A region with min equal to max gives a zero span. The float division in Update then yields
    /// NaN rather than throwing.
    /// </summary>
    public void RegionUpdated(int xMin, int xMax, int yMin, int yMax)
    {
        xMinMax = new Vector2Int(xMin, xMax);
        yMinMax = new Vector2Int(yMin, yMax);

        xSpan = xMinMax.y - xMinMax.x;
        ySpan = yMinMax.y - yMinMax.x;

        // Seeds both parameters before the first Update. initialized is set last, so Update never
        // reads an unset region.
        SetMousePosParamValue(0.5f, 0.5f);

        initialized = true;
    }

    void Update()
    {
        if (!initialized)
            return;

        Point mousePos = MouseUtils.GetSystemMousePos();

        // on smartphones, the touch or mouse position is only valid during the update phase, not further down the unity execution order (when this script is running)
        // so, we want to only run this script's update function when the position is valid, as well as check for that condition during the update phase only
        if(PlatformHelper.IsSmartphone && mousePos.x == -1)
        {
            // do not update as we have no mouse position for mobile users
            return; 
        }

        float xPos = mousePos.x;
        float yPos = mousePos.y;

        if (mouseInputUIIsShowing)
        {
            XRawInputText.text = xPos.ToString(); // did not bother with F0 format here not to allocate less memory
            YRawInputText.text = yPos.ToString();
        }

        // Example: for an x region of 100..500 with the mouse at 400, the clamp keeps 400,
        // subtracting 100 gives 300, and 300/400 = 0.75 goes to the animator. Then (0.75 - 0.5) *
        // 2 = 0.5 goes to the parameter. Positions outside the region pin to 0 or 1.
        xPos = Mathf.Clamp(xPos, xMinMax.x, xMinMax.y);
        yPos = Mathf.Clamp(yPos, yMinMax.x, yMinMax.y);

        xPos -= xMinMax.x;
        yPos -= yMinMax.x;

        xPercent = xPos / xSpan;
        yPercent = yPos / ySpan;

        // The animator gets the 0..1 fraction, before the -1..1 remap below.
        MousePosAnimator.SetFloat("x", xPercent);
        MousePosAnimator.SetFloat("y", yPercent);

        xPercent = (xPercent - 0.5f) * 2;
        // Y is flipped. The region's minimum y gives +1 and its maximum gives -1, while x runs
        // from -1 at its minimum to +1 at its maximum.
        yPercent = (0.5f - yPercent) * 2;

        if (mouseInputUIIsShowing)
        {
            XValueText.text = xPercent.ToString("F3");
            YValueText.text = yPercent.ToString("F3");
        }

        SetMousePosParamValue(xPercent, yPercent);
    }

    void SetMousePosParamValue(float xPercent, float yPercent)
    {
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MousePositionX, xPercent);
        specialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MousePositionY, yPercent);
    }
}
