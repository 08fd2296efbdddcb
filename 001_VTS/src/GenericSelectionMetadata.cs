/*
 * Holds the display and selection data for one entry in a generic selection list, pairing a
 * caller-supplied object of type T with its texts, icons, colour and optional per-item callback.
 */
using System;
using UnityEngine;

public class GenericSelectionItemMetadata<T> : GenericSelectionItemMetadataWithPerItemCallback
{
    public string ItemID;
    public T ItemGenericObject;
    public bool Selectable = true;
    public string ItemText;
    public string ItemSubText;
    public string ItemTag;
    public Texture2D Icon;
    public Texture2D IconRight;
    public bool PreSelected;
    public Nullable<Color> BackgroundColor;
    public MultiSelectionItem MultiSelectionItem;
}

public class GenericSelectionItemMetadataWithPerItemCallback
{
    public Action PerItemCallback;
}
