using UnityEngine;

/// <summary>
/// The buttons (gear, lock, mute, …) shown on a web item. They follow the item's size and alpha and, when the
/// hide-gear setting is on, fade out some seconds after they were last asked to show.
/// </summary>
public class WebItemButtonContainer : MonoBehaviour
{
    public CanvasGroup Buttons;

    private WebItem webItem;
    private float shownUntil;
    private float alpha = 1f;

    public float Alpha
    {
        get { return alpha; }
        set
        {
            alpha = Mathf.Clamp01(value);
            applyAlpha();
        }
    }

    public void Activate(WebItem item)
    {
        webItem = item;
        gameObject.SetActive(true);
        ShowForAtLeastSeconds(ConfigManager.GetInt(ConfigManager.C_WEBITEM_HIDE_GEAR_AFTER_SECS, WebItemConstants.DEFAULT_HIDE_GEAR_AFTER_SECONDS));
    }

    public void WebItemAspectOrScaleUpdated(float widthInUnits, float heightInUnits, float itemScale)
    {
        transform.localPosition = new Vector3(widthInUnits / 2f, heightInUnits / 2f, 0f);
        transform.localScale = Vector3.one / Mathf.Max(itemScale, 0.0001f);
    }

    public void ShowForAtLeastSeconds(float seconds)
    {
        shownUntil = Mathf.Max(shownUntil, Time.time + seconds);
        applyAlpha();
    }

    public bool ButtonsVisible()
    {
        return !ConfigManager.GetBool(ConfigManager.C_WEBITEM_HIDE_GEAR_ENABLED, WebItemConstants.DEFAULT_HIDE_GEAR_ENABLED) || Time.time < shownUntil;
    }

    private void Update()
    {
        if (webItem != null)
        {
            applyAlpha();
        }
    }

    private void applyAlpha()
    {
        if (Buttons != null)
        {
            Buttons.alpha = ButtonsVisible() ? alpha : 0f;
        }
    }
}
