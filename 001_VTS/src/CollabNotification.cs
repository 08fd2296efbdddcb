using TMPro;
using UnityEngine;

/// <summary>
/// Shows a short notification about the collab session (started, joined, kicked, …), naming the user
/// when one is given.
/// </summary>
public class CollabNotification : MonoBehaviour
{
    public TextMeshProUGUI NotificationText;

    public CollabNotificationType LastNotification { get; private set; }

    public string LastText { get; private set; }

    public void TriggerNotification(CollabNotificationType type, string userName)
    {
        string text = userName != null ? $"{type}: {userName}" : type.ToString();
        LastNotification = type;
        LastText = text;
        if (NotificationText != null)
        {
            NotificationText.text = text;
        }
        Debug.Log($"{VNetID.LOG_ID} Notification: {type}{(userName != null ? " (" + userName + ")" : "")}");
    }
}
