/*
 * Shows the asset-sharing consent window for joining a collab. Start builds its text, and
 * ShowWindow opens the setup window, animates this one in and opens AnimalView. OK records that
 * the user has fully joined a session before and allows model sharing, Cancel stops the collab;
 * both then hide the window.
 */
using Live2D.Cubism.Core;
using Mirror;
using TMPro;
using UnityEngine;

public class MultiplayerJoinInfo : SingletonMonoBehaviour<MultiplayerJoinInfo>
{
    public TextMeshProUGUI JoinInfoMainText;
    public Animator MainWindowAnimator;
    public MultiplayerSetupWindow MultiplayerWindow;
    public BirdOrPenguin AnimalView;

    /// <summary>
    /// Static so IsShown works without an instance; HideWindowIfShown relies on it to avoid hiding
    /// twice.
    /// </summary>
    private static bool shown = false;
    private string mainInfoTextString = string.Empty;
    private string mpInfoDetails = string.Empty;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Start()
    {
        string longText1 = L.GetString("coll_mp_info_join_1");
        string longText2 = L.GetString("coll_mp_info_join_2");
        string longText3 = L.GetString("coll_mp_info_join_3");
        // The fourth paragraph is emphasised and enlarged to 120%, with blank lines separating it
        // from the others.
        string longText4 = L.GetString("coll_mp_info_join_4").EmphasisNonBold().SizePercent(120);

        mainInfoTextString = longText1 + " " + longText2 + "\n\n" + longText3 + "\n\n" + longText4;

        JoinInfoMainText.SetText(mainInfoTextString);
    }

    public void Clicked_OK()
    {
        Debug.Log("[VNet] You have allowed asset sharing for this session.");

        // Make sure it's set (useful for inserted mid-collab participants)
        SingletonMonoBehaviour<CollabState>.Instance().SetUserFullyJoinedASessionBefore(true);

        SingletonMonoBehaviour<MessageHandler_ModelSharing>.Instance().AllowModelSharing();

        hideWindow();
    }

    public void Clicked_Cancel()
    {
        Debug.Log("[VNet] You have not allowed asset sharing for this session.");

        MultiplayerWindow.StopCollabNowAndExit();

        hideWindow();
    }

    /// <summary>
    /// Lets other code close the window safely whether or not it is open.
    /// </summary>
    public void HideWindowIfShown()
    {
        if (shown) hideWindow();
    }

    public void Clicked_SecurityInfo()
    {
        Debug.Log("[VNet] Asking user if VNet documentation URL should be opened: https://docs.example/wiki/Multiplayer");

        // Goes through WebHelper.AskBeforeOpen rather than opening the link directly.
        WebHelper.AskBeforeOpen("https://docs.example/wiki/Multiplayer", false);
    }

    public void ShowWindow()
    {
        MultiplayerWindow.ShowNetworkMultiplayerSetupWindow();
        MainWindowAnimator.SetBool("visible", true);

        shown = true;

        AnimalView.Open();
    }

    private void hideWindow()
    {
        // Hiding only animates out and closes AnimalView; the setup window opened in ShowWindow is
        // left as it is.
        MainWindowAnimator.SetBool("visible", false);

        shown = false;

        AnimalView.Close();
    }

    public static bool IsShown()
    {
        return shown;
    }
}
