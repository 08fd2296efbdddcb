/*
 * Payload sent to subscribers, carrying the new background's name.
 */
using System;

[Serializable]
public class BackgroundChangedEvent : IAPIMessage
{
    public string backgroundName;
}
