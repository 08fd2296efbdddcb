/*
 * Holds the data for one row of ItemSelectionWindow: texts, tags, availability badge, icon
 * sources, colors and layout flags. createList reads these fields to build the row and stores the
 * row in gameObject, which GoToMatch later shows or hides.
 */
using TMPro;
using UnityEngine;

public class ItemSelectionWindowEntry
{
    public const string ICON_SPACE = "             ";

    public GameObject gameObject;
    public string title;
    public string subTitle;
    public bool selectable;
    public bool preSelected;
    public bool selected;
    public TrackingParameterAvailability availableOn;
    public string tag;
    public string activeTag;
    public string base64Icon;
    public string selfDownloadingURL;
    public Color? iconBackgroundColor;
    public Texture2D cachedIcon;
    public bool cachedIconRemoveBackground;
    public string base64IconRight;
    public Color? colorOverride;
    public bool wrapping;
    public bool addLeftIconSpace;
    public ItemSelectionWindow.SceneItemItemFilterType? sceneItemType;
    public TextOverflowModes overflow = TextOverflowModes.Ellipsis;
}
