using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One falling emote of the Twitch emote dropper. It falls with the configured speed and gravity and is removed
/// when its lifetime is over.
/// </summary>
public class TwitchDrop : MonoBehaviour
{
    private static readonly List<TwitchDrop> onScreen = new List<TwitchDrop>();

    public CachedImageNormalOrAnimated Image;
    public RawImage Target;

    private Vector2 velocity;
    private float spawnTime;
    private float lifetime;

    public static int TotalOnScreen()
    {
        onScreen.RemoveAll(d => d == null);
        return onScreen.Count;
    }

    public static TwitchDrop Spawn(CachedImageNormalOrAnimated image, Transform parent)
    {
        GameObject dropObject = new GameObject("TwitchDrop", typeof(RectTransform));
        dropObject.transform.SetParent(parent, false);
        TwitchDrop drop = dropObject.AddComponent<TwitchDrop>();
        drop.Image = image;
        drop.Target = dropObject.AddComponent<RawImage>();
        drop.Target.color = new Color(1f, 1f, 1f, ConfigManager.GetFloat(ConfigManager.C_TW_F_DROPPER_OPACITY, 1f));
        drop.transform.localScale = Vector3.one * ConfigManager.GetFloat(ConfigManager.C_TW_F_DROPPER_SIZE, 1f);
        drop.velocity = Vector2.down * ConfigManager.GetFloat(ConfigManager.C_TW_F_DROPPER_INITIAL_DROP_SPEED, 0.3f);
        drop.lifetime = ConfigManager.GetFloat(ConfigManager.C_TW_F_DROPPER_LIFETIME, 9f);
        drop.spawnTime = Time.time;
        onScreen.Add(drop);
        return drop;
    }

    public static void RemoveAll()
    {
        foreach (TwitchDrop drop in onScreen)
        {
            if (drop != null)
            {
                Destroy(drop.gameObject);
            }
        }
        onScreen.Clear();
    }

    private void Update()
    {
        float age = Time.time - spawnTime;
        if (age > lifetime)
        {
            onScreen.Remove(this);
            Destroy(gameObject);
            return;
        }
        velocity += Physics2D.gravity * ConfigManager.GetFloat(ConfigManager.C_TW_F_DROPPER_GRAVITY_MULTIPLIER, 1f) * Time.deltaTime * 0.1f;
        transform.localPosition += (Vector3)(velocity * Screen.height * Time.deltaTime);
        if (Image != null && Image.GetForTime(age) != null)
        {
            Target.texture = Image.GetForTime(age).texture;
        }
    }
}
