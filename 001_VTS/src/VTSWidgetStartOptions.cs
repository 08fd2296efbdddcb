/*
 * Holds the settings a VTSWidget reads in Initialize: ID and prefab, placement and size, fade
 * time, which buttons show, help content and callbacks, with a copy constructor that duplicates
 * every field.
 */
using System;
using UnityEngine;

[Serializable]
public class VTSWidgetStartOptions
{
    public String WidgetID;
    public VTSWidget WidgetPrefab;

    public Action<VTSWidget> Callback_CloseButton = null;
    public Action<VTSWidget> Callback_HelpButton = null;

    public bool AllowDragging = true;
    public bool Show_DragIndicator = true;
    /// <summary>
    /// Y counts downward here; Initialize negates it.
    /// </summary>
    public Vector2 InitialPosition = new Vector2(100, 100);

    /// <summary>
    /// A value of 0.1 or less on either axis leaves the prefab size unchanged.
    /// </summary>
    public Vector2 SizeOverridePixels = new Vector2(-1, -1);

    public Action<VTSWidget> Callback_WidgetInitialized = null;
    public Action<VTSWidget, Vector2> Callback_WidgetClosed = null;

    public float FadeTime = 0.17f;

    public bool Show_HelpButton = true;
    public bool Show_CloseButton = true;

    public string Text_HelpWindow = null;
    public string URL_HelpWindow = null;

    public VTSWidgetStartOptions() { }

    /// <summary>
    /// Copies all fifteen fields; Vector2 values are copied, while the prefab reference and
    /// callbacks are shared with the source. A null argument throws NullReferenceException.
    /// </summary>
    public VTSWidgetStartOptions(VTSWidgetStartOptions startOptionsToCopy)
    {
        this.WidgetID = startOptionsToCopy.WidgetID;
        this.WidgetPrefab = startOptionsToCopy.WidgetPrefab;
        this.AllowDragging = startOptionsToCopy.AllowDragging;
        this.InitialPosition = startOptionsToCopy.InitialPosition;
        this.SizeOverridePixels = startOptionsToCopy.SizeOverridePixels;
        this.FadeTime = startOptionsToCopy.FadeTime;

        this.Show_DragIndicator = startOptionsToCopy.Show_DragIndicator;
        this.Show_HelpButton = startOptionsToCopy.Show_HelpButton;
        this.Show_CloseButton = startOptionsToCopy.Show_CloseButton;
        this.Text_HelpWindow = startOptionsToCopy.Text_HelpWindow;
        this.URL_HelpWindow = startOptionsToCopy.URL_HelpWindow;

        this.Callback_CloseButton = startOptionsToCopy.Callback_CloseButton;
        this.Callback_HelpButton = startOptionsToCopy.Callback_HelpButton;
        this.Callback_WidgetInitialized = startOptionsToCopy.Callback_WidgetInitialized;
        this.Callback_WidgetClosed = startOptionsToCopy.Callback_WidgetClosed;
    }

    /// <summary>
    /// The -10 to 10 FadeTime range here is wider than what Initialize uses, which treats values at
    /// or below 0.0001 as no fade and clamps the rest to 0.1 to 3 seconds.
    /// </summary>
    public bool IsValid()
    {
        return
            WidgetID != null && !StringHelper.IsNullOrEmptyOrWhitespace(WidgetID)
            && WidgetPrefab != null
            && MathExtensions.IsValidNumberBetween(FadeTime, -10, 10);
    }
}
