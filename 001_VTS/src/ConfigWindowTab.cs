/*
 * Base class for config window tabs. Awake applies the platform layout, widens the tab on desktop
 * and turns its raycaster off. Initialize, called by the controller, decides through WindowID
 * whether the tab is selected and toggles input blocking. Subclasses supply scroll handling,
 * initialization and close behavior.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public abstract class ConfigWindowTab : MonoBehaviour
{
    public const string LOG_TAG = "[Config]";

    public int WindowID;

    public RectTransform scrollPosition;

    protected bool isSelected;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// Looked up once and then cached; the same pattern is used for the raycaster.
    /// </summary>
    protected CanvasGroup CanvasGroup {
        get
        {
            canvasGroup = canvasGroup != null ? canvasGroup : GetComponent<CanvasGroup>();
            return canvasGroup;
        }
    }

    private GraphicRaycaster raycaster;
    protected GraphicRaycaster Raycaster {
        get
        {
            raycaster = raycaster != null ? raycaster : GetComponent<GraphicRaycaster>();
            return raycaster;
        }
    }

    public void Awake()
    {
        // has to be here, because the window tabs are all instantiated
        // and there start can be called after ConfigurationWindowController Start()
        SetPlatformLayout(Application.platform);

        if (PlatformHelper.IsDesktop)
        {
            // make the tab wider on the right
            RectTransform rectTransform = transform as RectTransform;

            // anchor to right edge
            Vector2 anchorMin = rectTransform.anchorMin;
            anchorMin.x = 1;
            rectTransform.anchorMin = anchorMin;

            // move to the left so the entire tab is in the container
            Vector2 anchoredPosition = rectTransform.anchoredPosition;
            anchoredPosition.x = -1120;
            rectTransform.anchoredPosition = anchoredPosition;

            // extend width
            rectTransform.sizeDelta = new Vector2(1800, rectTransform.sizeDelta.y);

            // set scroll view to better fit

            if (scrollPosition != null)
            {
                scrollPosition.SetLeft(scrollPosition.offsetMin.y + 200f);
                scrollPosition.SetRight(scrollPosition.offsetMax.y - 200f);
            }
        }
        
        ShowScrollbar(true);
        // Input stays off until Initialize selects this tab.
        Raycaster.enabled = false;
    }

    public void Start()
    {
    }

    /// <summary>
    /// On desktop the slider follows show; on other platforms it is always hidden. Inactive sliders
    /// are included in the search so a hidden slider can be shown again.
    /// </summary>
    public void ShowScrollbar(bool show)
    {
        if (scrollPosition == null)
        {
            return;
        }

        if (PlatformHelper.IsDesktop)
        {
            scrollPosition.GetComponentInChildren<Slider>(true).gameObject.SetActive(show);
        }
        else
        {
            scrollPosition.GetComponentInChildren<Slider>(true).gameObject.SetActive(false);
        }
    }

    public abstract float GetScrollPos();
    public abstract void OnScrollRectMoved(Vector2 newScrollRectPos);
    public abstract void UpdateScrollUpDownButtons();

    protected void setIsSelected(int selectedTab)
    {
        // Selected only when the tab's WindowID equals the id passed in.
        isSelected = WindowID.Equals(selectedTab);
    }

    protected void hideOrShowDependingOnIfSelected()
    {
        // Unselected tabs neither block nor receive raycasts.
        CanvasGroup.blocksRaycasts = isSelected;
        Raycaster.enabled = isSelected;
    }

    public bool IsSelected()
    {
        return isSelected;
    }

    public abstract void Initialize(int selectedTab);

    public abstract void SetPlatformLayout(RuntimePlatform platform);

    public abstract void ClosedConfig();
}
