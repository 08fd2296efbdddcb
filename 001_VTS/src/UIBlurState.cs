/*
 * Counts blur requests. Blur turns on at the first StartBlur and turns off 1.5 seconds after the
 * count falls to zero, unless another StartBlur arrives first and cancels the pending shutdown. On
 * platforms other than desktop both calls do nothing.
 */
using LeTai.Asset.TranslucentImage;
using UnityEngine;

public class UIBlurState : SingletonMonoBehaviour<UIBlurState>
{
    private const float BLUR_OFF_DELAY_SECONDS = 1.5f;

    public TranslucentImageSource BlurSource;
    [SerializeField] private bool currentlyActive = false;
    [SerializeField] private int blurOnCount = 0;

    private bool allowBlur = false;

    private void Awake()
    {
        allowBlur = PlatformHelper.IsDesktop;
        InitializeSingleton(this);
    }

    public void StartBlur()
    {
        if (!allowBlur)
        {
            return;
        }

        CancelInvoke(nameof(stopBlurDelayed));
        blurOnCount++;
        BlurSource.enabled = true;
        currentlyActive = true;
    }

    public void StopBlur()
    {
        if (!allowBlur)
        {
            return;
        }

        // Two starts and one stop leave the count at 1 with the blur still on; surplus stops are
        // held at zero.
        blurOnCount--;

        if (blurOnCount <= 0)
        {
            blurOnCount = 0;
            Invoke(nameof(stopBlurDelayed), BLUR_OFF_DELAY_SECONDS);
        }
    }

    private void stopBlurDelayed()
    {
        BlurSource.enabled = false;
        currentlyActive = false;
    }
}
