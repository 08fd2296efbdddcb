using InfoWindowNamespace;
using Live2D.Cubism.Rendering.Masking;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The Cubism Mask UI.
/// </summary>
public class CubismMaskConfigUI : SingletonMonoBehaviour<CubismMaskConfigUI>
{
    public ItemSelectionWindow SelectionWindow;
    public TextMeshProUGUI CubismMaskInfoText;
    public Lean.Gui.LeanToggle UseBilinearFilteringForLive2DMaskTexture;
    /// <summary>
    /// Static so other code can read the filter choice without an instance; set from config in
    /// Awake and by the toggle.
    /// </summary>
    public static bool cubismMaskBilinearFiltering = false;

    /// <summary>
    /// Tells this dialog's answer apart from other selection events.
    /// </summary>
    private string MaskConfigSelectionEventID = ItemSelectionWindow.EventID("MaskConfigSelection");
    /// <summary>
    /// Parallel to the entries list built in ClickedMaskConfigButton: selectedID indexes both, so
    /// they must be added to in the same order.
    /// </summary>
    private List<Tuple<int, int>> maskSettings = new List<Tuple<int, int>>();
    private int maskRes,
                maskCount;
    private CubismTextureManagerSetResult actualSettings;

    private void Awake()
    {
        SingletonMonoBehaviour<CubismMaskConfigUI>.InitializeSingleton(this);
        // Puts the saved value onto the toggle and keeps the same value in the static field.
        cubismMaskBilinearFiltering = ConfigManager.SetToggle(this.UseBilinearFilteringForLive2DMaskTexture, ConfigManager.C_USE_BILINEAR_FILTERING_LIVE2D_MASKS);
    }

    private void Start()
    {
        // Saved values; if either is zero or below, setMaskParameters skips applying them.
        maskRes = ConfigManager.GetInt(ConfigManager.C_LIVE2D_MASK_RES);
        maskCount = ConfigManager.GetInt(ConfigManager.C_LIVE2D_MASK_COUNT);
        CubismMaskInfoText.text = "...";
        setMaskInitial();
    }

    private void setMaskInitial()
    {
        // The texture is refreshed before the UI reads it and before the saved parameters are
        // applied.
        CubismMaskTexture.GlobalMaskTexture.RefreshRenderTexture();
        setValuesOnUI();
        setMaskParameters(maskRes, maskCount);
    }

    /// <summary>
    /// Sets text on UI with inforamtion about mask textures.
    /// </summary>
    private void setValuesOnUI()
    {
        // Send information back to UI
        Tuple<int, int> currentSettings = getCurrentRealMaskTextureSizeAndMaxMasks();
        // Item1 is the texture side length and Item2 the tile count, whatever the variable names
        // say.
        int maxMasks = currentSettings.Item1;
        int subdivisions = currentSettings.Item2;
        // Side length of one mask area, e.g. 8192 with 256 gives sqrt(8192²·Channels/256) =
        // 512·√Channels. Integer arithmetic: 16384² is 2^28, so the product stays inside int only
        // while Channels is below 8.
        int vis = (int)Math.Sqrt((maxMasks * maxMasks * CubismMaskTexture.GlobalMaskTexture.Channels) / subdivisions);
        string text1 = string.Format(L.GetString("cubism_mask_selection_entry_a"), string.Format("{0} x {1}", maxMasks, maxMasks), subdivisions);
        string text2 = string.Format(L.GetString("cubism_mask_selection_entry_b"), string.Format("{0} x {1}", vis, vis));
        CubismMaskInfoText.text = text1 + "\n" + text2;
    }

    /// <summary>
    /// Gets the current true mask texture size and maximum masks allowed, as given by the graphics card.
    /// </summary>
    /// <returns>A Tuple consisting of (Item1) the mask resolution and (Item2) the max. number of masks.</returns>
    private static Tuple<int, int> getCurrentRealMaskTextureSizeAndMaxMasks()
    {
        // Figure out how many masks the mask texture can hold
        int maxMaskDimensions = CubismMaskTexture.GlobalMaskTexture.Size;
        int subdivisions = CubismMaskTexture.GlobalMaskTexture.Subdivisions;
        int maxPossibleMasks;
        // Subdivision level n gives 2^n × 2^n tiles, e.g. level 4 gives 256. Any level outside 0–6
        // gives 0.
        switch (subdivisions)
        {
            case 0:
                maxPossibleMasks = 1 * 1;
                break;
            case 1:
                maxPossibleMasks = 2 * 2;
                break;
            case 2:
                maxPossibleMasks = 4 * 4;
                break;
            case 3:
                maxPossibleMasks = 8 * 8;
                break;
            case 4:
                maxPossibleMasks = 16 * 16;
                break;
            case 5:
                maxPossibleMasks = 32 * 32;
                break;
            case 6:
                maxPossibleMasks = 64 * 64;
                break;
            default:
                maxPossibleMasks = 0;
                break;
        }

        return new Tuple<int, int>(maxMaskDimensions, maxPossibleMasks);
    }

    /// <summary>
    /// Called when the Cubism Mask Configurate button is pressed
    /// </summary>
    public void ClickedMaskConfigButton()
    {
        // Read before the list is built so the current option can be preselected.
        Tuple<int, int> currentSettings = getCurrentRealMaskTextureSizeAndMaxMasks();
        InfoWindow.Instance().ShowInfo(L.GetString("cubism_mask_warning"));

        List<ItemSelectionWindowEntry> entries = new List<ItemSelectionWindowEntry>();
        // Cleared with the entries so old indices cannot match new rows.
        maskSettings.Clear();

        // See what the maximum supported values are and add all supported ones to a selectable List
        foreach (int res in CubismMaskTextureManager.ValidResolutions)
        {
            foreach (int subdiv in CubismMaskTextureManager.ValidMaskCounts)
            {
                // Only offer resolutions/options that the platform supports.
                if (!CubismMaskTextureManager.ResolutionSupportedOnCurrentPlatform(res))
                {
                    // Skipped rows add to neither list, keeping both in step.
                    continue;
                }

                // Make current option preselected in scrollbox
                bool isCurrentSettings = currentSettings.Item1 == res && currentSettings.Item2 == subdiv;

                int vis = (int)Math.Sqrt((res * res * CubismMaskTexture.GlobalMaskTexture.Channels) / subdiv);
                string lead = " ";
                string text1 = lead + "<size=102%>" + string.Format(L.GetString("cubism_mask_selection_entry_a"), string.Format("{0} x {1}", res, res), subdiv) + "</size>";
                string text2 = lead + "<size=82%>" + string.Format(L.GetString("cubism_mask_selection_entry_b"), string.Format("{0} x {1}", vis, vis)) + "</size>";
                entries.Add(new ItemSelectionWindowEntry() { title = text1 + "\n" + text2, selectable = true, preSelected = isCurrentSettings });
                maskSettings.Add(new Tuple<int, int>(res, subdiv));
            }
        }

        string infoText = L.GetString("cubism_mask_settings_explanation");
        SelectionWindow.ShowForResult(MaskConfigSelectionEventID, infoText, entries, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (success && (eventID.Equals(MaskConfigSelectionEventID)))
        {
            // Only the upper bound is checked; the index comes straight from the selection window.
            if (maskSettings != null && selectedID < maskSettings.Count)
            {
                Tuple<int, int> maskSetting = maskSettings[selectedID];
                if (maskSetting != null)
                {
                    setMaskParameters(maskSetting.Item1, maskSetting.Item2);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing if the singleton does not exist yet.
    /// </summary>
    private static void tryResetMaskResAndCountToDefault()
    {
        var instance = SingletonMonoBehaviour<CubismMaskConfigUI>.Instance();
        if (instance != null)
        {
            instance.setMaskParameters(
                CubismMaskTextureManager.GetDefaultTextureResolution(),
                CubismMaskTextureManager.GetDefaultMaskCount());
        }
    }

    private void setMaskParameters(int maskRes, int maskCount)
    {
        // Cancel previously scheduled config saving (only do after last change)
        CancelInvoke("persistCurrentSettings");

        // Apply the textures with new settings
        var cubismMaskTextureManager = SingletonMonoBehaviour<CubismMaskTextureManager>.Instance();
        // Without a manager or with a non-positive value nothing is applied, saved or checked.
        if (cubismMaskTextureManager != null && maskRes > 0 && maskCount > 0)
        {
            var bilinear = ConfigManager.GetBool(ConfigManager.C_USE_BILINEAR_FILTERING_LIVE2D_MASKS);
            Debug.Log($"{CubismMaskTextureManager.DEBUG_TAB} Attempting to set global Live2D mask texture to resolution {maskRes}x{maskRes}, " +
                $"subdivided to allow for {maskCount} masks. If this crashes the app, try deleting your config file \"vts_config.json\" in the \"Config\" folder. " +
                $"Bilinear filering: {bilinear}");

            // Try to apply new settings and remember effectively applied settings
            this.actualSettings = cubismMaskTextureManager.SetMaskTextureParameters(maskRes, maskCount);
            // On failure the UI keeps showing the previous values.
            if (this.actualSettings.Success)
            {
                // Get and show actual mask texture settings
                setValuesOnUI();
            }

            if (this.actualSettings.Success && this.actualSettings.ChangesMade)
            {
                // Schedule config saving if not already saved
                int savedRes = ConfigManager.GetInt(ConfigManager.C_LIVE2D_MASK_RES);
                int savedCount = ConfigManager.GetInt(ConfigManager.C_LIVE2D_MASK_COUNT);
                // The saved count is compared with the result's MaskCount, which is tiles times
                // channels, not the option chosen in the list.
                if (savedRes != this.actualSettings.Resolution || savedCount != this.actualSettings.MaskCount)
                {
                    Invoke(nameof(persistCurrentSettings), 10);
                }
            }

            // Warn user if too many masks for platform and new mask settings
            WaitThenShowWarningToUserIfMaskLimitCurrentlyExceeded();
        }
    }

    private void persistCurrentSettings()
    {
        Debug.Log($"{CubismMaskTextureManager.DEBUG_TAB} Saving global Live2D mask texture resolution {this.actualSettings.Resolution}x{this.actualSettings.Resolution}, " +
            $"subdivided to allow for {this.actualSettings.MaskCount} masks. Will use this as default next time.");
        ConfigManager.SetInt(ConfigManager.C_LIVE2D_MASK_RES, this.actualSettings.Resolution);
        ConfigManager.SetInt(ConfigManager.C_LIVE2D_MASK_COUNT, this.actualSettings.MaskCount);
    }

    public void ToggleUsingBilinearFilteringForLive2DMasks(bool useBilinear)
    {
        Debug.Log($"{CubismMaskTextureManager.DEBUG_TAB}" +
            $" Will{(useBilinear ? " " : " not ")}use bilinear filtering for Live2D masks.");
        cubismMaskBilinearFiltering = useBilinear;
        ConfigManager.SetBool(ConfigManager.C_USE_BILINEAR_FILTERING_LIVE2D_MASKS, useBilinear);
        // The render texture is recreated so the new filter takes effect without reloading the
        // model.
        CubismMaskTexture.GlobalMaskTexture.RefreshRenderTexture();
    }

    /// <summary>
    /// Waits a moment, then shows an error to the user if currently required mask settings exceed mask resolution and count.
    /// </summary>
    public static void WaitThenShowWarningToUserIfMaskLimitCurrentlyExceeded()
    {
        // Throws if the singleton does not exist.
        SingletonMonoBehaviour<CubismMaskConfigUI>.Instance().checkIfMaskLimitExceededAndWarnUserDelayed();
    }

    /// <summary>
    /// Waits a moment, then shows an error to the user if currently required mask settings exceed mask resolution and count.
    /// </summary>
    private void checkIfMaskLimitExceededAndWarnUserDelayed()
    {
        // Wait a little until new textures should be initialized
        Invoke(nameof(checkIfMaskLimitExceededAndWarnUserNow), 1);
    }

    private void checkIfMaskLimitExceededAndWarnUserNow()
    {
        checkIfMaskLimitExceeded(true);
    }

    /// <summary>
    /// Gets whether the currenly required mask settings exceed mask resolution and count.
    /// </summary>
    /// <param name="warnUser">Show information to the user, if required</param>
    /// <returns></returns>
    private bool checkIfMaskLimitExceeded(bool warnUser)
    {
        // Check if we have too many masks
        int maskCount = CubismMaskTextureManager.GetNumberOfCurrentMasks();
        int maxAvailableMasks = getCurrentRealMaskTextureSizeAndMaxMasks().Item2;
        // Limit comes from the subdivision table, e.g. level 4 allows 256; an unknown level allows
        // 0, so any mask counts as exceeded.
        bool tooManyMasks = maskCount > maxAvailableMasks;
        string debugText = $"{CubismMaskTextureManager.DEBUG_TAB} Available masks: {maxAvailableMasks}. Used masks: {maskCount}. ";
        if (tooManyMasks)
        {
            Debug.LogError(debugText + "Mask limit exceeded! Models will most likely not render correctly. Increase the mask limit in the VTube Studio settings or use fewer masks in your models.");
        }
        else
        {
            Debug.Log(debugText + "No masking issues found.");
        }

        // Show a message to the user that the current mask limit was exceeded (if present)
        bool isStandalone = PlatformHelper.IsDesktop;

        string moreText = null;

        // With warnUser false this only logs and returns the result.
        if (warnUser && tooManyMasks)
        {
            if (!isStandalone)
            {
                string text = string.Format(L.GetString("cubism_too_many_masks_error"), maxAvailableMasks, maskCount) + "\n";
                InfoWindow.Instance().ShowInfo(string.Format(text, maxAvailableMasks, maskCount), moreText, false, true);
            }
            else
            {
                // Only on desktop and for at most 256 masks is a one-click switch to the defaults
                // offered, 8192 px and 256 masks there; above that the user just gets the message.
                if (maskCount <= 256)
                {
                    string text = string.Format(L.GetString("cubism_too_many_masks_error"), maxAvailableMasks, maskCount) + "\n"
                                    + "\n" + L.GetString("mask_settings_recommend")
                                    + "\n\n\n" + L.GetString("mask_settings_apply_now_k").SizePercent(133);
                    YesNo.Instance().Ask(maskCountExtend_256_masks_8192_pixels, text);
                }
                else
                {
                    string text = string.Format(L.GetString("cubism_too_many_masks_error"), maxAvailableMasks, maskCount) + "\n";
                    InfoWindow.Instance().ShowInfo(string.Format(text, maxAvailableMasks, maskCount), moreText, false, true);
                }
            }
        }

        return tooManyMasks;
    }

    private void maskCountExtend_256_masks_8192_pixels(YesNoResult yesNoResult)
    {
        // Any answer other than Yes leaves the settings unchanged.
        if (yesNoResult == YesNoResult.Yes)
        {
            CubismMaskConfigUI.tryResetMaskResAndCountToDefault();
        }
    }
}
