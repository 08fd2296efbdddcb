using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The row of badges in front of a chat message. A template renderer is copied once per badge the user has;
/// slots whose sprite is null are skipped, so the badges close up.
/// </summary>
public class TwitchBadgeStack : MonoBehaviour
{
    public SpriteRendererWithShadow Template;
    public float BadgeSpacing = 1f;

    private readonly List<SpriteRendererWithShadow> badgeRenderers = new List<SpriteRendererWithShadow>();

    public void InitStack()
    {
        foreach (SpriteRendererWithShadow renderer in badgeRenderers)
        {
            Destroy(renderer.gameObject);
        }
        badgeRenderers.Clear();
    }

    public void AddBadge(TwitchBadgeInfo badge)
    {
        if (badge == null || badge.BadgeSprite == null || Template == null)
        {
            return;
        }
        SpriteRendererWithShadow renderer = Instantiate(Template, Template.transform.parent);
        renderer.gameObject.name = badge.BadgeName;
        renderer.SetName(badge.BadgeName);
        renderer.gameObject.SetActive(true);
        renderer.UpdateSprite(badge.BadgeSprite);
        renderer.transform.localPosition = Template.transform.localPosition + Vector3.right * BadgeSpacing * badgeRenderers.Count;
        badgeRenderers.Add(renderer);
    }

    public void DeleteTemplate()
    {
        if (Template != null)
        {
            Destroy(Template.gameObject);
            Template = null;
        }
    }

    public List<SpriteRendererWithShadow> GetBadgeRenderers()
    {
        return badgeRenderers;
    }
}
