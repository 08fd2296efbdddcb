/*
 * Opens a multi-selection window as the settings for spawning Twitch viewers. ShowConfig hides the
 * main config window, builds a request with a single on/off entry that starts off, a test button
 * and a Done button with no Cancel button, then shows it. When the window closes, closeConfig
 * disposes the request and shows the config window again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shows the configuration window for spawning Twitch Chat viewers.
/// </summary>
public class TwitchViewerSpawner : SingletonMonoBehaviour<TwitchViewerSpawner>
{
    private const string LOG_TAG = "[TwitchViewerSpawner]";

    MultiSelectionWindowRequest twitchViewerSpawnerConfig;
    bool twitchViewerSpawnerConfigActive = false;

    void Awake()
    {
        
    }

    // Start is called before the first frame update
    void Start()
    {
        // The singleton is registered in Start, not in Awake.
        InitializeSingleton(this);
    }

    public void ShowConfig()
    {
        // The config window may be absent; both here and on close, a null instance is simply
        // skipped.
        ConfigWindowController cc = ConfigWindowController.Instance();
        if (cc != null)
        {
            cc.Hide();
        }

        // A new request is built on each call.
        twitchViewerSpawnerConfig = new MultiSelectionWindowRequest();
        twitchViewerSpawnerConfig.AllowedItems = -1;
        twitchViewerSpawnerConfig.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;

        twitchViewerSpawnerConfig.ShowAnimationGraph = false;
        twitchViewerSpawnerConfig.ShowHelp = false;
        twitchViewerSpawnerConfig.OkButtonTextOverride = L.GetString("done_b_1");
        twitchViewerSpawnerConfig.HideCancelButton = true;
        twitchViewerSpawnerConfig.WindowClosedCallback = closeConfig;

        twitchViewerSpawnerConfig.TopButtonText = L.GetString("m_general_test");
        twitchViewerSpawnerConfig.ShowTopButton = true;
        twitchViewerSpawnerConfig.MainTopButtonClickedCallback = testButtonClicked;
        twitchViewerSpawnerConfig.ExplanationString = StringHelper.EmphasisNonBold(L.GetString("twitch_ft_emote_dropper_sel_1")) + "\n" +
            L.GetString("twitch_ft_emote_dropper_sel_2");


        MultiSelectionItemData builder;


        bool useTrandformedErrorAxisPosition = false;
        builder = twitchViewerSpawnerConfig.AddNewItemWithIDFromBuilder();
        builder.SetFirstLine(L.GetString("general_ft_on")).SetSecondLine(L.GetString("general_ft_on_e")).SetHelpLine(L.GetString("tw_f_drop_help")).
            SetCurrentlyOn(useTrandformedErrorAxisPosition).SetInitiallyOn(useTrandformedErrorAxisPosition).SetRequestType(MultiSelectionRequestUIEntryType.OnOff).
            SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);

        // The flag is true from showing until closeConfig runs.
        twitchViewerSpawnerConfigActive = true;
        MultiSelectionWindow.GetInstance().ShowForResult(twitchViewerSpawnerConfig);
    }

    private void closeConfig(MultiSelectionWindowCloseType type)
    {
        twitchViewerSpawnerConfigActive = false;
        twitchViewerSpawnerConfig.Dispose();
        // Cleared after disposal, so the next ShowConfig builds a fresh request.
        twitchViewerSpawnerConfig = null;

        ConfigWindowController cc = ConfigWindowController.Instance();
        if (cc != null)
        {
            cc.Show();
        }
    }

    private void testButtonClicked()
    {
        
    }
}
