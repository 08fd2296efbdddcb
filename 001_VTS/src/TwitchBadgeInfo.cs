using UnityEngine;

/// <summary>
/// One badge slot of a chat message: its sprite (null when the user doesn't have it) and the slot's name.
/// </summary>
public class TwitchBadgeInfo
{
    public Sprite BadgeSprite;
    public string BadgeName;

    public TwitchBadgeInfo(Sprite badgeSprite, string badgeName)
    {
        BadgeSprite = badgeSprite;
        BadgeName = badgeName;
    }
}
