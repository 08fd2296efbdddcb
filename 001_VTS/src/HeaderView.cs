/*
 * Scroller cell that shows one collapsible section header, bound to a shared header data object
 * that also holds the expand animation state. SetData copies the data's title, height, icon,
 * localization controls and folder texture into the UI, and RefreshCellView binds the same data
 * again. Update keeps easing ExpandState toward ExpandTarget and turns the toggle arrow. Because
 * that progress lives in the data rather than the view, the animation carries on when the cell is
 * recycled. A click toggles the section and notifies the owner through the stored callback; with
 * Ctrl held, it expands or collapses every section through the editor window instead.
 */
using System;

public class HeaderView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
	const int HEADER_TEXT_X_WITHOUT_ICON = 80;
	const int HEADER_TEXT_X_WITH_ICON = 190;

    public const int EXTRA_SPACE_MIN_HEIGHT = 0;
    public const int EXTRA_SPACE_MAX_HEIGHT = 200;

    public UnityEngine.UI.LayoutElement ItemLayoutElement;
    public TMPro.TextMeshProUGUI HeaderTitleText;
    public UnityEngine.UI.RawImage HeaderIcon;
    public UnityEngine.UI.RawImage BackgroundImage;
    public UnityEngine.UI.RawImage ExpandToggleImage;
    public UnityEngine.UI.RawImage ExpandToggleImage_Icon;
    public UnityEngine.Texture2D FolderOpenTexture;
    public UnityEngine.Texture2D FolderClosedTexture;
    public UnityEngine.GameObject LocalizationButton;
    public StatusIndicator LocalizationStatusIndicator;

    ExpEditorData_HeaderCellData data;
    System.Action sectionExpanded;

    /// <summary>
    /// Must run before Update or RefreshCellView, since both read the stored data and would throw
    /// while it is null.
    /// </summary>
    public void SetData(ExpEditorData_HeaderCellData data, int dataIndex, System.Action sectionExpanded)
    {
        this.data = data;
        this.dataIndex = dataIndex;
        this.sectionExpanded = sectionExpanded;
        // The background image component is destroyed on the first bind and the field is cleared,
        // so later binds skip this block.
        if (BackgroundImage != null)
        {
            UnityEngine.Object.Destroy(BackgroundImage);
            BackgroundImage = null;
        }

        LocalizationButton?.SetActive(data.GetLocalizationButtonVisible());
        LocalizationStatusIndicator.gameObject.SetActive(data.GetLocalizationStatusIndicatorVisible());
        LocalizationStatusIndicator.SetStatus(data.GetLocalizationStatusIndicatorState());

        // A null title shows as empty text, and trailing whitespace is trimmed.
        var title = data.DisplayedText == null ? string.Empty : data.DisplayedText.TrimEnd();
        HeaderTitleText.text = title;

        ItemLayoutElement.minHeight = data.GetViewHeight();

        var hasIcon = data.HeaderIconTexture != null;

        HeaderIcon.gameObject.SetActive(hasIcon);
        HeaderIcon.texture = hasIcon ? data.HeaderIconTexture : null;

        // The folder icon is hidden when a header icon is present, but its texture still follows
        // Expanded.
        ExpandToggleImage_Icon.enabled = !hasIcon;
        ExpandToggleImage_Icon.texture = data.Expanded ? FolderOpenTexture : FolderClosedTexture;
        
        // Applies the current ExpandState to the arrow right away, so a freshly bound cell does
        // not show a stale rotation for a frame.
        animateOpenClose();

    }

    public override void RefreshCellView()
    {
        SetData(data, dataIndex, sectionExpanded);
    }

    void Update()
    {
        animateOpenClose();
    }

    void animateOpenClose()
    {
        // ExpandState moves at 9 units per second. At 60 FPS (deltaTime about 0.0167) that is
        // about 0.15 per frame, so a full 0-to-1 swing takes about 7 frames.
        if (data.ExpandState < data.ExpandTarget)
        {
            data.ExpandState += UnityEngine.Time.deltaTime * 9f;
        }
        else if (data.ExpandState > data.ExpandTarget)
        {
            data.ExpandState -= UnityEngine.Time.deltaTime * 9f;
        }


        data.ExpandState = data.ExpandState.Clamp01();


        // Once within 0.001 of the target, the value snaps to it, so the fixed-size steps stop
        // instead of stepping back and forth across it.
        if (Math.Abs(data.ExpandState - data.ExpandTarget) < 0.001f)
        {
            data.ExpandState = data.ExpandTarget;
        }

        // An ExpandState of 0 points the arrow at -90 degrees and 1 points it at -180; 0.5 gives
        // -135.
        ExpandToggleImage.transform.localEulerAngles = UnityEngine.Vector3.Lerp(new UnityEngine.Vector3(0, 0, -90), new UnityEngine.Vector3(0, 0, -180), data.ExpandState);
    }

    public void LeftClicked_Header()
    {
        // With either Ctrl key held, the opposite of this header's state is applied to every
        // section. The method then returns without toggling this header locally or invoking the
        // callback.
        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightControl))
        {
            UnityEngine.Object.FindFirstObjectByType<ExpressionEditorWindow>().ExpandCollapseAllSections(!data.Expanded);
            return;
        }

        data.Expanded = !data.Expanded;
        // ExpandTarget mirrors Expanded as 0 or 1, and Update then eases ExpandState toward it.
        data.ExpandTarget = data.Expanded ? 1f : 0f;

        sectionExpanded?.Invoke();
    }

    public void Clicked_EditButton()
    {
        UnityEngine.Object.FindFirstObjectByType<ExpressionEditorWindow>().UserWantsToEditListItem(data);
    }
}
