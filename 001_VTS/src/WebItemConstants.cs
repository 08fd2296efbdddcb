using UnityEngine;

/// <summary>
/// Defaults and limits of web items (web pages shown as items).
/// </summary>
public static class WebItemConstants
{
    public const bool DETAILED_LOG = false;
    public const bool DEFAULT_USE_CUSTOM_CSS = false;
    public const string DEFAULT_CUSTOM_CSS = "";
    public const int DEFAULT_WEB_ITEM_ZOOM = 100;
    public const bool DEFAULT_HIDE_GEAR_ENABLED = false;
    public const int DEFAULT_HIDE_GEAR_AFTER_SECONDS = 5;
    public static readonly Vector2Int DEFAULT_WEB_ITEM_RES_XY = new Vector2Int(1280, 720);
    public static readonly Vector2Int MIN_WEB_ITEM_RES_XY = new Vector2Int(100, 100);
    public static readonly Vector2Int MAX_WEB_ITEM_RES_XY = new Vector2Int(3840, 2160);
}
