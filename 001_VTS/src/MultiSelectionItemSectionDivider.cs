/*
 * Shows a section title row inside the multi-selection list and collapses or expands it when the
 * list is filtered. Initialize stores the entry data, sets the title text and height, and can
 * remove the divider line. SetFiltered applies the collapse or expansion at once and records
 * whether the state just changed. LateUpdate later finishes the change by deactivating or
 * reactivating the two content objects and clearing those flags.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class MultiSelectionItemSectionDivider : MonoBehaviour
{
    public RectTransform MainRectTransform;
    public RawImage MainBGImage;
    public TextMeshProUGUI MainTitleText;
    public RawImage DividerLineImage;
    public RectTransform contentTransform1;
    public RectTransform contentTransform2;
    public RectTransform mainTransform;
    /// <summary>
    /// If MainBGImage is assigned, only that RawImage component is destroyed, not its GameObject,
    /// and the whole divider is deactivated straight away.
    /// </summary>
    void Awake()
    {
        if (MainBGImage != null)
        {
            Destroy(MainBGImage);
            MainBGImage = null;
            this.gameObject.SetActive(false);
        }
    }

    private MultiSelectionItemData data;
    void Start()
    {

    }
    public void Initialize(MultiSelectionItemData dataItem, bool isFirstItemInList)
    {
        this.data = dataItem;
        string stringToUse = this.data != null && this.data.FirstLine != null ? this.data.FirstLine : string.Empty;
        MainTitleText.SetText(stringToUse);
        // The first title in the list is 80 units tall and every later one is 140.
        int titleHeight = isFirstItemInList ? 80 : 140;
        MainRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, titleHeight);
        // For SimpleNoLine the divider line's GameObject is destroyed and the reference nulled, so
        // this check skips it on any later call.
        if (this.data.SectionTitleType == MultiSelectionItemSectionDividerType.SimpleNoLine && DividerLineImage != null)
        {
            Destroy(DividerLineImage.gameObject);
            DividerLineImage = null;
        }
    }

    public MultiSelectionItemData GetData()
    {
        return this.data;
    }	

    private bool isFiltered = false;
    private bool wasJustFiltered = false;

    private bool wasJustUnFiltered = false;

    public bool GetFiltered()
    {
        return isFiltered;
    }

    /// <summary>
    /// The transition flags are computed before isFiltered is overwritten. For example, going from
    /// false to true sets wasJustFiltered, while true to true sets neither flag. Filtering flattens
    /// the content's y scale to 0 and sets the height to -22; unfiltering restores scale 1 and a
    /// height of 130.
    /// </summary>
    public void SetFiltered(bool filterItem)
    {
        wasJustFiltered = !isFiltered && filterItem;
        wasJustUnFiltered = isFiltered && !filterItem;
        isFiltered = filterItem;
        
        if (filterItem)
        {
            contentTransform1.localScale = new Vector3(1, 0, 1);
            contentTransform2.localScale = new Vector3(1, 0, 1);
            float titleHeight = -22;
            mainTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, titleHeight);
        }
        else
        {
            contentTransform1.localScale = Vector3.one;
            contentTransform2.localScale = Vector3.one;
            float titleHeight = 130;
            mainTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, titleHeight);
        }
    }

    /// <summary>
    /// Runs once per frame after Update. It repeats the collapse, hides the content objects and
    /// clears the flag; after an unfilter it reactivates them. Each flag is handled once and then
    /// reset.
    /// </summary>
    private void LateUpdate()
    {
        if(wasJustFiltered)
        {
            contentTransform1.localScale = new Vector3(1, 0, 1);
            contentTransform2.localScale = new Vector3(1, 0, 1);
            float titleHeight = -22;
            mainTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, titleHeight);
            contentTransform1.gameObject.SetActive(false);
            contentTransform2.gameObject.SetActive(false);
            wasJustFiltered = false;
        }

        if(wasJustUnFiltered)
        {
            contentTransform1.gameObject.SetActive(true);
            contentTransform2.gameObject.SetActive(true);
            wasJustUnFiltered = false;
        }
    }

}
