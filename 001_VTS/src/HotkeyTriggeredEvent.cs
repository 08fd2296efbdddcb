/*
 * Payload for one hotkey trigger, including model details and whether the API fired it.
 */
using System;

[Serializable]
public class HotkeyTriggeredEvent : IAPIMessage
{
    public string hotkeyID;
    public string hotkeyName;
    public string hotkeyAction;
    public string hotkeyFile;
    public bool hotkeyTriggeredByAPI;

    public string modelID;
    public string modelName;
    public bool isLive2DItem;
}
