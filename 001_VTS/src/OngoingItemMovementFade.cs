/*
 * Holds the state of one timed move of a SceneItem from start to end position, size and rotation.
 * The caller advances it with Progress each step, which turns elapsed time into a 0..1 fraction,
 * maps it through the chosen fade curve and interpolates the current values. The single-argument
 * constructor sets up a timer only, with no item or endpoints, so Progress on it only tracks time
 * when doLerp is false.
 */
using System;
using System.Runtime.CompilerServices;

internal class OngoingItemMovementFade
{
    /// <summary>
    /// Static and created lazily by the first full constructor, so every instance shares one curve
    /// helper.
    /// </summary>
    private static CurveHelper curveHelper = null;

    public SceneItem item;
    public CurveFadeMode fadeMode;
    public float posX_start;
    public float posX_end;
    public float posX;
    public float posY_start;
    public float posY_end;
    public float posY;
    public float size_start;
    public float size_end;
    public float size;
    public float rotation_start;
    public float rotation_end;
    public float rotation;
    public float currentTime;
    public float totalTime;
    public float percentDone;
    public bool canBeStoppedByUser;

    public OngoingItemMovementFade(SceneItem thisItem, CurveFadeMode fade, float fadeTime, bool stoppable, float posX_A, float posX_B, float posY_A, float posY_B, float size_A, float size_B, float rot_A, float rot_B)
    {
        if (curveHelper == null)
        {
            curveHelper = CurveHelper.Instance();
        }

        item = thisItem;
        currentTime = 0;
        // Keeps totalTime above zero so the division in Progress is safe. A fadeTime of 0 becomes
        // 0.001 and finishes on the first nonzero step, and 45 becomes 30.
        totalTime = fadeTime.ClampBetween(0.001f, 30);
        percentDone = 0;
        canBeStoppedByUser = stoppable;
        fadeMode = fade;
        posX_start = posX_A;
        posX_end = posX_B;
        posX = posX_A;
        posY_start = posY_A;
        posY_end = posY_B;
        posY = posY_A;
        size_start = size_A;
        size_end = size_B;
        size = size_A;
        rotation_start = rot_A;
        rotation_end = rot_B;
        rotation = rot_A;
    }

    public OngoingItemMovementFade(float totalOffScreenCountdown)
    {
        // When item is offscreen and countdown is ongoing, it is destroyed once countdown time is up.
        currentTime = 0;
        totalTime = totalOffScreenCountdown;
        percentDone = 0;
        // fadeMode is not used and no lerp is done.
    }

    private void lerp(float y)
    {
        // LerpUnclamped lets a curve sample outside 0..1 overshoot or undershoot the endpoints.
        posX = UnityEngine.Mathf.LerpUnclamped(posX_start, posX_end, y);
        posY = UnityEngine.Mathf.LerpUnclamped(posY_start, posY_end, y);
        size = UnityEngine.Mathf.LerpUnclamped(size_start, size_end, y);
        // LerpAngle takes the short way round: from 350 to 10 at 0.5 it gives 360, not 180.
        rotation = UnityEngine.Mathf.LerpAngle(rotation_start, rotation_end, y);
    }

    public bool Progress(float progressBySeconds, bool doLerp)
    {
        // Negative deltas are treated as zero so time never runs backwards.
        if (progressBySeconds < 0)
        {
            progressBySeconds = 0;
        }

        currentTime += progressBySeconds;

        percentDone = currentTime / totalTime;

        // With totalTime 2, four steps of 0.5, 0.5, 0.5 and 0.6 give 2.1 / 2 = 1.05, which counts
        // as finished and is stored as exactly 1, so the last lerp lands on the curve's end value.
        bool finished = percentDone >= 1;
        percentDone = finished ? 1 : percentDone.Clamp01();

        if (doLerp)
        {
            float grr = curveHelper.SampleCurveAt(fadeMode, percentDone);

            lerp(grr);
        }

        return finished;
    }
}
