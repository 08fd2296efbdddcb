/*
 * One row of the scene item list: clicking the row toggles its selected state and colour and
 * reports it to ItemSceneConfigWindow, while the info button reports separately.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SceneItemListUIEntry : MonoBehaviour
{
    public ItemSceneWindow ItemSceneConfigWindow;
    public TextMeshProUGUI ItemNameText;
    public TextMeshProUGUI ModelNameText;
    public GameObject ModelIcon;
    public GameObject LayerIcon;
    public TextMeshProUGUI ItemFPSText;
    public TextMeshProUGUI ItemOrderText;
    public RawImage NegativeSceneOrderIndicator;
    public RawImage ItemIcon;
    public Image BaseItem;
    public bool IsSelected;
    public Color SelectedColor;
    public Color DeselectedColor;
    public bool JustClickedInfo;
    public ItemMetadata ItemObject;

    public void OnClick()
    {
        // A row click directly after OnClickInfo is ignored once and leaves the selection
        // unchanged.
        if (JustClickedInfo)
        {
            JustClickedInfo = false;
            return;
        }
        
        IsSelected = !IsSelected;
        
        if (IsSelected)
            BaseItem.color = SelectedColor;
        else
            BaseItem.color = DeselectedColor;

        ItemSceneConfigWindow.ItemInListClicked(this, IsSelected);
    }

    public void OnClickInfo()
    {
        JustClickedInfo = true;
        ItemSceneConfigWindow.ItemInfoButtonInListClicked(this);
    }
}
