/*
 * Item event payload; itemPosition is in viewport coordinates scaled to -1 to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemEvent : IAPIMessage
{
    public string itemEventType;
    public string itemInstanceID;
    public string itemFileName;
    public Vector2 itemPosition;
}
