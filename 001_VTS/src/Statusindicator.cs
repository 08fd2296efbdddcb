/*
 * Colors a status image by connection state, and repaints only when the given status differs from
 * the stored one.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusIndicator : MonoBehaviour
{
    public RawImage StatusIndicatorImage;

    private UIStatus currentStatus;

    public void SetStatus(UIStatus newStatus)
    {
        // currentStatus starts as the enum's default value, so passing that value before any other
        // leaves the image color unchanged.
        if (newStatus != currentStatus)
        {
            currentStatus = newStatus;
            updateStatus(currentStatus);
        }
    }

    public UIStatus GetStatus()
    {
        return currentStatus;
    }

    private void updateStatus(UIStatus statusToSetOnUI)
    {
        switch (statusToSetOnUI)
        {
            // Any status other than the four listed below keeps the image's previous color.
            default:
                break;

            case UIStatus.Off:
                StatusIndicatorImage.color = Colors.Color.ConnectionOff;
                break;

            case UIStatus.Failed:
                StatusIndicatorImage.color = Colors.Color.ConnectionFailed;
                break;

            case UIStatus.Pending:
                StatusIndicatorImage.color = Colors.Color.ConnectionInProgress;
                break;

            case UIStatus.Success:
                StatusIndicatorImage.color = Colors.Color.ConnectionSuccess;
                break;
        }
    }
}
