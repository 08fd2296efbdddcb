/*
 * Asks the user to allow or deny a plugin. ShowForResult fills the name, origin, developer and
 * icon from a PluginEntry and opens the window. Each button handler sets that entry's Authorized
 * flag, closes the window and raises pluginPermissionChanged with the same entry.
 */
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PluginPermissionWindow : AutoScaleWindow
{

    [System.Serializable]
    public class PluginPermissionEvent : UnityEvent<PluginEntry> { }

    public PluginPermissionEvent pluginPermissionChanged;

    public RectTransform MainWindowPanel;

    public LeanWindow window;

    public LeanButton allowButton, denyButton;

    public TextMeshProUGUI pluginNameText, developerName, pluginOrigin;

    public RawImage pluginIconImage;

    [SerializeField]
    private PluginEntry currentPlugin;

    void Start()
    {
        initializeWindow();
    }

    private void initializeWindow()
    {
        // Zero alpha plus TurnOff keep the window hidden until the first request.
        GetComponent<CanvasGroup>().alpha = 0;

        window.TurnOff();

        RectTransform rectTransform = transform as RectTransform;
        rectTransform.SetLeft(0);
        rectTransform.SetRight(0);

        SetAutoScaleWindow(MainWindowPanel, 80, 2450);
        SetWindowScalingActive(true);
    }

    public bool ShowForResult(PluginEntry plugin)
    {
        if (plugin == null)
        {
            Debug.LogError("Failed to start plugin authentication request: plugin is null.");
            // Returns false and leaves the window and the current entry untouched.
            return false;
        }
        currentPlugin = plugin;
        pluginNameText.text = currentPlugin.Name;
        pluginOrigin.text = currentPlugin.Origin;
        developerName.text = currentPlugin.Developer;
        pluginIconImage.texture = currentPlugin.IconTexture;
        // Rescaling runs before TurnOn, so the window opens at its updated size.
        UpdateScale();
        window.TurnOn();
        return true;
    }

    public void AllowPressed()
    {
        currentPlugin.Authorized = true;
        window.TurnOff();
        // Listeners get the entry after Authorized is already set. The null check covers an event
        // that was never assigned.
        if (pluginPermissionChanged != null) pluginPermissionChanged.Invoke(currentPlugin);
    }

    public void DenyPressed()
    {
        currentPlugin.Authorized = false;
        window.TurnOff();
        if (pluginPermissionChanged != null) pluginPermissionChanged.Invoke(currentPlugin);
    }
}
