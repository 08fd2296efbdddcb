/*
 * Drives the Workshop preview window for one item. ShowFor fills every text field, panel and badge
 * from a VTubeStudioSteamWorkshopItem and then makes the window visible, while Hide forgets the
 * item and closes the window. The item from ShowFor stays in currentSteamWorkshopItem, so the
 * button handlers for the website, artist, modeler, extra images and quick download act on it.
 * Quick download uses the static WorkshopHelper.QuickDownloadOngoing flag, hands the item to
 * WorkshopAccessManager and gets progress and completion callbacks back. On success the downloaded
 * item goes to WorkshopUploadDownloadSelection to be loaded into the scene.
 */
using System;
using System.Collections.Generic;
using Lean.Gui;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorkshopPreviewWindow : MonoBehaviour
{
    public Animator MoreImagesAnimator;
    public Animator CreditingRequiredAnimator;
    public ImagePreviewReuse AdditionalImagePreview;
    public GameObject WindowGameObject;
    public GameObject WindowShadowGameObject;
    public GameObject ArtistWindowGameObject;
    public GameObject ArtistWindowShadowGameObject;
    public GameObject ModelerWindowGameObject;
    public GameObject ModelerWindowShadowGameObject;
    public GameObject CreatorIcon_General;
    public GameObject CreatorIcon_Verified;
    public GameObject QuickDownloadButton;
    public GameObject QuickDownloadButtonClickBlocker;
    public Animator QuickDownloadButtonAnimator;
    public WorkshopAccessManager SteamWorkshopAccessManager;

    public SelfDownloadingImage ItemPreviewSelfDownloadingImage;
    public RawImage ItemPreviewRawImage;
    public Texture2D NoPreviewTexture;
    public StarRating StarRatingBar;
    public TextMeshProUGUI ItemNameText;
    public TextMeshProUGUI ItemCreatorText;
    public TMP_InputField ItemDescriptionText;
    public TextMeshProUGUI ItemDescriptionTextContent;
    public TextMeshProUGUI ItemDateText;
    public TextMeshProUGUI ItemViewsText;
    public TextMeshProUGUI SubscribedCountText;
    public TextMeshProUGUI CommentCountText;
    public TextMeshProUGUI UpVoteText;
    public TextMeshProUGUI DownVoteText;
    public TextMeshProUGUI ArtistText;
    public TextMeshProUGUI ModelerText;
    public TextMeshProUGUI FileSizeText;
    public TextMeshProUGUI AnimatedItemText;
    public TextMeshProUGUI Live2DItemText;

    public List<GameObject> AdditionalImageButtons;
    
    public WorkshopVoteButton VoteButton;
    public WorkshopUploadDownloadSelection WorkshopUploadDownload;
    public VerifiedCreators VerifiedCreatorsPanel;

    /// <summary>
    /// Mirrors the last Show call; IsShown and the website button read it instead of checking the
    /// GameObject.
    /// </summary>
    private bool windowVisible = false;
    private VTubeStudioSteamWorkshopItem currentSteamWorkshopItem = null;
    /// <summary>
    /// Item from the previous ShowFor call, kept so the next call can tell whether the item ID
    /// changed; Hide clears it, so the next ShowFor always counts as a change.
    /// </summary>
    private VTubeStudioSteamWorkshopItem previousSteamWorkshopItem = null;
    /// <summary>
    /// Clears the static quick-download flag and the button's progress state, so the button starts
    /// unblocked whatever value the shared flag had before.
    /// </summary>
    public void Awake()
    {
        WorkshopHelper.QuickDownloadOngoing = false;
        lastQuickDownloadProgress = 0f;
        QuickDownloadButtonClickBlocker.SetActive(false);
        QuickDownloadButtonAnimator.SetFloat("Progress", 0f);
    }

    public void Show(bool show)
    {
        windowVisible = show;
        WindowGameObject.SetActive(show);
        WindowShadowGameObject.SetActive(show);
    }

    public bool IsShown()
    {
        return windowVisible;
    }

    /// <summary>
    /// Missing data gets a fallback instead of an error: a null Credits shows "?", a null artist or
    /// modeler hides that panel, and a negative FileSizeBytes hides the size text.
    /// allowQuickDownload only toggles the quick-download button.
    /// </summary>
    public void ShowFor(VTubeStudioSteamWorkshopItem itemToShow, bool allowQuickDownload)
    {
        resetData();

        currentSteamWorkshopItem = itemToShow;
        // Only a change of item ID, or a first showing, resets the description scroll, so
        // reopening the same item keeps the user's scroll position.
        bool referenceChanged = false;
        if ((previousSteamWorkshopItem == null) || (previousSteamWorkshopItem == null) || (previousSteamWorkshopItem.WorkshopItem.Id != currentSteamWorkshopItem.WorkshopItem.Id))
            referenceChanged = true;

        previousSteamWorkshopItem = currentSteamWorkshopItem;


        VTubeStudioSteamWorkshopItemType itemType = itemToShow.WorkshopItemType;

        ItemPreviewSelfDownloadingImage.LoadTextureAsync(itemToShow.IconURL);
        ItemNameText.text = WorkshopHelper.SteamFormattingToTMP(itemToShow.WorkshopItem.Title);
        ItemCreatorText.text = (itemToShow.Credits == null) ? "?" : itemToShow.Credits;
        ItemDescriptionText.text = WorkshopHelper.SteamFormattingToTMP(itemToShow.Description, true) + "\n";
        ItemDateText.text = itemToShow.GetLongDateString();
        ItemViewsText.text = itemToShow.WorkshopItem.NumUniqueWebsiteViews.ToString();
        SubscribedCountText.text = itemToShow.WorkshopItem.NumSubscriptions.ToString();
        CommentCountText.text = itemToShow.WorkshopItem.NumComments.ToString();

        // Resetting scroll status in case we changed the description text
        if (referenceChanged)
        {
            RectTransform rt = ItemDescriptionTextContent.GetComponent<RectTransform>();
            rt.offsetMin = new Vector2(0, 0);
            rt.offsetMax = new Vector2(0, 0);
        }

        
        VoteButton.SetVoteTextFields(itemToShow.WorkshopItem);


        bool artistAvailable = itemToShow.Artist != null;
        ArtistWindowGameObject.SetActive(artistAvailable);
        ArtistWindowShadowGameObject.SetActive(artistAvailable);
        // Names flagged as Twitter handles are shown as links, and ArtistFieldClicked opens only
        // those, so plain names do nothing when clicked.
        ArtistText.text = artistAvailable ? (itemToShow.ArtistIsTwitter ? StringHelper.GetTextAsLink(itemToShow.Artist) : itemToShow.Artist) : string.Empty;

        bool modelerAvailable = itemToShow.Modeler != null;
        ModelerWindowGameObject.SetActive(modelerAvailable);
        ModelerWindowShadowGameObject.SetActive(modelerAvailable);
        ModelerText.text = modelerAvailable ? (itemToShow.ModelerIsTwitter ? StringHelper.GetTextAsLink(itemToShow.Modeler) : itemToShow.Modeler) : string.Empty;

        // Zero is a real size; only a negative value means the size is unknown.
        bool fileSizeAvailable = itemToShow.FileSizeBytes >= 0;
        FileSizeText.gameObject.SetActive(fileSizeAvailable);
        FileSizeText.text = fileSizeAvailable ? StringHelper.GetHumanReadableFileSizeFromBytes(itemToShow.FileSizeBytes) : string.Empty;



        float fakeScore = itemToShow.WorkshopItem.Score;
        // Up and down votes are summed as uints. With the check below, stars appear only for a
        // score above 0.0001 and at least one vote, so an item with a score but no votes shows no
        // rating.
        uint votesTotal = itemToShow.WorkshopItem.VotesDown + itemToShow.WorkshopItem.VotesUp;

        VoteButton.InitForItem(itemToShow.WorkshopItem);


        if ((fakeScore > 0.0001f) && (votesTotal >= 1))
        {
            StarRatingBar.SetRating(fakeScore);
            StarRatingBar.gameObject.SetActive(true);
        }
        else
        {
            StarRatingBar.gameObject.SetActive(false);
        }


        Show(true);

        // The verified icon needs both the owner ID to pass WorkshopHelper.IsVerified and the
        // item's own Verified flag; either one alone shows the general icon.
        bool verifiedByAuthorID = WorkshopHelper.IsVerified(itemToShow.WorkshopItem.Owner.Id);

        bool showVerified = verifiedByAuthorID && itemToShow.Verified;
        CreatorIcon_General.SetActive(!showVerified);
        CreatorIcon_Verified.SetActive(showVerified);

        VerifiedCreatorsPanel.UpdateVerifiedCreatorPanel(itemToShow.WorkshopItem.Owner.Id.Value, showVerified);

        bool hasAdditionalImages = itemToShow.AdditionalPreviewCount > 0;
        // Each badge's AtBottom parameter follows one credit panel: this one the modeler panel,
        // the crediting badge below the artist panel.
        MoreImagesAnimator.SetBool("Show", hasAdditionalImages);
        MoreImagesAnimator.SetBool("AtBottom", modelerAvailable);


        bool needsCrediting = itemToShow.CreditingRequired;
        CreditingRequiredAnimator.SetBool("Show", needsCrediting);
        CreditingRequiredAnimator.SetBool("AtBottom", artistAvailable);

        QuickDownloadButton.SetActive(allowQuickDownload);

        // Both labels are hidden first and then at most one is shown: for an Item, Live2DItem wins
        // over Animated, and models show neither.
        AnimatedItemText.gameObject.SetActive(false);
        Live2DItemText.gameObject.SetActive(false);
        bool isAnimatedItem = itemType == VTubeStudioSteamWorkshopItemType.Item && itemToShow.Animated;

        if (itemType == VTubeStudioSteamWorkshopItemType.Item && itemToShow.Live2DItem)
        {
            Live2DItemText.gameObject.SetActive(true);
        }
        else if (isAnimatedItem)
        {
            AnimatedItemText.gameObject.SetActive(true);
        }


        // Buttons at or past AdditionalPreviewCount are hidden; if an item has more previews than
        // buttons, only the first AdditionalImageButtons.Count can be opened.
        for (int i = 0; i < AdditionalImageButtons.Count; i++)
        {
            if (i < itemToShow.AdditionalPreviewCount)
            {
                _ = itemToShow.AdditionalPreviews[i]; // cache it

                AdditionalImageButtons[i].SetActive(true);
            }
            else
            {
                AdditionalImageButtons[i].SetActive(false);
            }
        }
    }

    private void resetData()
    {

    }

    public void Hide()
    {
        currentSteamWorkshopItem = null;
        previousSteamWorkshopItem = null;

        Show(false);
    }

    /// <summary>
    /// Opens the item page only while the window is visible and the item has a non-blank URL.
    /// </summary>
    public void OpenSteamWorkshopWebsiteButtonClicked()
    {
        if (windowVisible && (currentSteamWorkshopItem != null) && (currentSteamWorkshopItem.WorkshopItem.Url != null) && !StringHelper.IsNullOrEmptyOrWhitespace(currentSteamWorkshopItem.WorkshopItem.Url))
            WebHelper.Open(currentSteamWorkshopItem.WorkshopItem.Url);
    }

    public void ClickedAdditionalPreviewImage(int imageID)
    {
        if ((currentSteamWorkshopItem != null) && (currentSteamWorkshopItem.AdditionalPreviews.Count > imageID))
        {
            string link = currentSteamWorkshopItem.AdditionalPreviews[imageID];
            AdditionalImagePreview.EnableWindow(link);
        }
    }

    /// <summary>
    /// When WorkshopHelper.ALLOW_LIVE2D_ITEMS is false, models and Live2D items get a warning and
    /// no download state changes. Otherwise a download starts only if none is running, and the
    /// click blocker stays up until doneCallbackQuickDownload runs.
    /// </summary>
    public void ClickedQuickDownloadButton()
    {
        if (!WorkshopHelper.ALLOW_LIVE2D_ITEMS)
        {
            if (currentSteamWorkshopItem.Live2DItem || (currentSteamWorkshopItem.WorkshopItemType == VTubeStudioSteamWorkshopItemType.Model))
            {
                WorkshopHelper.ShowLive2DItemWarning();
                return;
            }
        }


        if (!WorkshopHelper.QuickDownloadOngoing && (currentSteamWorkshopItem != null))
        {
            WorkshopHelper.QuickDownloadOngoing = true;
            lastQuickDownloadProgress = 0f;
            QuickDownloadButtonClickBlocker.SetActive(true);
            QuickDownloadButtonAnimator.SetFloat("Progress", 0f);

            SteamWorkshopAccessManager.StartQuickDownload(currentSteamWorkshopItem, progressCallbackQuickDownload, doneCallbackQuickDownload);
        }
    }

    /// <summary>
    /// Highest accepted progress of the current quick download; it is reset to 0 on start and on
    /// completion.
    /// </summary>
    private float lastQuickDownloadProgress = 0f;

    /// <summary>
    /// Drops a report that moves backwards and is still below 0.2, for example 0.15 after 0.18. A
    /// drop that lands at 0.2 or above, such as 0.25 after 0.6, is still shown.
    /// </summary>
    private void progressCallbackQuickDownload(float currentProgress)
    {
        if ((currentProgress < lastQuickDownloadProgress) && (currentProgress < 0.2f))
            return;


        lastQuickDownloadProgress = currentProgress;
        QuickDownloadButtonAnimator.SetFloat("Progress", currentProgress);
    }

    /// <summary>
    /// Acts only while the shared flag is still set, so a completion that arrives after the flag
    /// was cleared changes nothing.
    /// </summary>
    private void doneCallbackQuickDownload(bool success, VTubeStudioSteamWorkshopItem downloadedItem)
    {
        if (WorkshopHelper.QuickDownloadOngoing)
        {
            success = success && (downloadedItem != null);

            WorkshopHelper.QuickDownloadOngoing = false;
            lastQuickDownloadProgress = 0f;
            QuickDownloadButtonClickBlocker.SetActive(false);
            QuickDownloadButtonAnimator.SetFloat("Progress", 0f);
            // The downloaded item is passed on only when success is true and it is not null.
            if (success)
                WorkshopUploadDownload.AddDownloadedItemToVTubeStudioAndLoadIntoScene(downloadedItem);
        }
    }



    /// <summary>
    /// Both credit fields open a link only for Twitter-flagged names, and they go through
    /// WebHelper.AskBeforeOpen rather than opening the link directly.
    /// </summary>
    public void ArtistFieldClicked()
    {
        if ((currentSteamWorkshopItem != null) && (currentSteamWorkshopItem.ArtistIsTwitter) && (currentSteamWorkshopItem.Artist != null))
            WebHelper.AskBeforeOpen(currentSteamWorkshopItem.Artist, true);
    }
    
    public void ModelerFieldClicked()
    {
        if ((currentSteamWorkshopItem != null) &&(currentSteamWorkshopItem.ModelerIsTwitter) && (currentSteamWorkshopItem.Modeler != null))
            WebHelper.AskBeforeOpen(currentSteamWorkshopItem.Modeler, true);
    }
}
