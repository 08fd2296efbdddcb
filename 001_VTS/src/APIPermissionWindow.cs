/*
 * Runs a singleton pop-up that asks the user to allow one API permission for a plugin, or shows a
 * generic message with a single button. Show stores the request, the callback and the permission,
 * opens the window and fills its text. The OK or Cancel handler then closes the window, passes the
 * user's answer to the callback and clears that state so the next Show can run. requestWindowReady
 * and currentlyConfiguringPlugin together gate IsReady, so a prompt cannot open while another is
 * showing or while a plugin's permission settings list is open. That list is built by
 * ShowPermissionConfigForPlugin in the shared multi-selection window, whose events come back
 * through MultiSelectWindowEvent and are saved through APIPermissionData.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lean.Gui;
using static APIPermissionData;

/// <summary>
/// User has to give permission in a Pop up window -- "Plugin ABC` would like to save
/// images inside your custom images folder" -- Yes / No
/// </summary>
public class APIPermissionWindow : MonoBehaviour
{
    public const string LOG_TAG = "[APIPermissions]";


    /// <summary>
    /// Set in Awake; Instance logs an error and returns null if no window has woken yet.
    /// </summary>
    private static APIPermissionWindow _instance;
    public static APIPermissionWindow Instance()
    {
        if (_instance == null)
        {
            Debug.LogError("[APIPermissions] Tried to access uninitialized singleton.");
            return null;
        }
        return _instance;
    }




    public LeanWindow BaseWindow;
    public RectTransform MainWindowPanel;

    public Animator PermissionAnimator;

    public VTubeStudioAPI APIController;

    public TextMeshProUGUI PermissionTextField_1;
    public TextMeshProUGUI PermissionTextField_2;
    public TextMeshProUGUI PermissionTextField_3;
    public TextMeshProUGUI WarningTextField;
    public TextMeshProUGUI ButtonTextField_OK_Generic;
    public TextMeshProUGUI ButtonTextField_OK;
    public TextMeshProUGUI ButtonTextField_Cancel;


    /// <summary>
    /// Switched on when the window opens and switched off only after the closing delay.
    /// </summary>
    public GameObject[] MainWindowUIElements;
    public RawImage PluginIcon;
    public GameObject PluginIconParent;

    /// <summary>
    /// True while the window is open; deactivateUIElements checks it so that reopening during the
    /// close delay keeps the icon.
    /// </summary>
    private bool on = false;

    /// <summary>
    /// False from Show until a button handler finishes; first set true at the end of initWindow.
    /// </summary>
    public bool requestWindowReady = false;
    /// <summary>
    /// Texture owned by this window; it is destroyed when replaced, or after the window has closed.
    /// </summary>
    private Texture2D iconTexture;



    /// <summary>
    /// Non-null while a plugin's permission settings list is open.
    /// </summary>
    private MultiSelectionWindowRequest permissionConfigRequest = null;
    private PluginEntry currentlyConfiguringPlugin = null;


    /// <summary>
    /// These three hold the pending prompt between Show and the button click, and every button
    /// handler clears them.
    /// </summary>
    private APIBaseMessage<PermissionRequest> currentRequestAskingForPermission = null;
    private Action<string, string, string, APIPermission, bool, APIBaseMessage<PermissionRequest>> currentPermissionAskCallback;
    /// <summary>
    /// Nullable because a generic message carries no permission.
    /// </summary>
    private APIPermission? currentlyAskingForPermission = null;




    private void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        initWindow();
    }


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
            test_Show();
        }
    }

    private void test_Show()
    {
    }


    private void initWindow()
    {
        // make transparent while inactive. we need this to make the transition work, the panel outside the screen to start off with.
        this.GetComponent<CanvasGroup>().alpha = 0;
        // disableWindow also schedules deactivateUIElements 1.3 seconds later, even though the
        // window starts closed.
        disableWindow();

        RectTransform panel = (RectTransform)this.transform;
        panel.SetLeft(0);
        panel.SetRight(0);


        deactivateUIElements();
        PluginIcon.texture = null;
        PluginIconParent.SetActive(false);

        // was initialized
        requestWindowReady = true;
    }


    /// <summary>
    /// doneCallback: plugin name, developer, ID, permission, was asked OK?
    /// false = asked, user said no
    /// true = asked, user said yes
    /// 
    /// can also display a generic message.
    /// 
    /// </summary>
    public bool Show(bool generic, string genericTextA, string genericTextB, string genericTopText, string genericButtonText, APIPermission? permission, string pluginName, string developerName, APIBaseMessage<PermissionRequest> originalRequest, string pluginIcon, Action<string, string, string, APIPermission, bool, APIBaseMessage<PermissionRequest>> doneCallback)
    {
        // Refuses while a prompt or the settings list is open, and on non-desktop platforms.
        if (!IsReady())
        {
            // cant do currently
            Debug.LogError("[APIPermissions] Cannot currently ask user to grant permission: permission request window already active.");
            return false;
        }


        if (!generic)
        {
            // Only permission prompts need a value; for a generic message permission may be null.
            if (permission == null || !permission.HasValue)
            {
                Debug.LogError("[APIPermissions] Cannot ask user to grant permission: permission is null or invalid.");
                return false;
            }
        }


        // Marked busy before any UI work so that a second Show is refused.
        requestWindowReady = false;

        currentRequestAskingForPermission = originalRequest;
        currentPermissionAskCallback = doneCallback;
        currentlyAskingForPermission = permission;



        enableWindow();
        ResetAnimation();

        Texture2D texture = null;

        // A missing icon leaves texture null, and initializeUI then keeps the icon area hidden.
        if (pluginIcon != null && pluginIcon.Length > 0)
        {
            texture = TextureHelper.TextureFromStringOrNull(pluginIcon);
        }


        if (generic)
        {
            initializeUI_Generic(genericTextA, genericTextB, genericTopText, genericButtonText);
        }
        else
        {
            // permission must have value in here
            initializeUI(permission.Value, pluginName, developerName, texture);
        }
        // True only means the prompt is showing; the user's answer arrives later through
        // doneCallback.
        return true;
    }

    public void ClickedButtonOK_Generic()
    {

        // A generic message has no callback, so closing only clears the pending state and frees
        // the window.
        disableWindow();


        currentRequestAskingForPermission = null;
        currentPermissionAskCallback = null;
        currentlyAskingForPermission = null;

        requestWindowReady = true;
    }

    // buttons that appear when actually asking for user permission
    public void ClickedButtonOK()
    {
        disableWindow();


        // The callback gets the plugin name, developer and ID from the request's session, the
        // permission asked for, and true for allowed.
        if (currentRequestAskingForPermission != null && currentPermissionAskCallback != null)
        {
            currentPermissionAskCallback(currentRequestAskingForPermission.sessionAuthInfo.pluginName, currentRequestAskingForPermission.sessionAuthInfo.developerName, currentRequestAskingForPermission.sessionAuthInfo.pluginID, currentlyAskingForPermission.Value, true, currentRequestAskingForPermission);
        }

        currentRequestAskingForPermission = null;
        currentPermissionAskCallback = null;
        currentlyAskingForPermission = null;

        requestWindowReady = true;
    }


    // buttons that appear when actually asking for user permission
    public void ClickedButtonCancel()
    {
        disableWindow();


        if (currentRequestAskingForPermission != null && currentPermissionAskCallback != null)
        {
            // Same call as OK but with false, meaning the user declined.
            currentPermissionAskCallback(currentRequestAskingForPermission.sessionAuthInfo.pluginName, currentRequestAskingForPermission.sessionAuthInfo.developerName, currentRequestAskingForPermission.sessionAuthInfo.pluginID, currentlyAskingForPermission.Value, false, currentRequestAskingForPermission);
        }

        currentRequestAskingForPermission = null;
        currentPermissionAskCallback = null;
        currentlyAskingForPermission = null;

        // Ready is restored only after the callback returns, so a Show called from inside the
        // callback is refused.
        requestWindowReady = true;
    }



    // open window and, activate elements
    private void enableWindow()
    {
        // Cancels a deactivation still pending from an earlier close, so a quick reopen is not
        // hidden 1.3 seconds later.
        CancelInvoke("deactivateUIElements");
        foreach (GameObject element in MainWindowUIElements)
        {
            element.SetActive(true);
        }


        

        on = true;
        BaseWindow.TurnOn();
    }


    // close window and deactivate all elements in a delay to enable the animation
    private void disableWindow()
    {
        on = false;
        BaseWindow.TurnOff();

        CancelInvoke("deactivateUIElements");
        // The elements stay active until the close animation has played out.
        Invoke("deactivateUIElements", 1.3f); // the animation lasts 1.0f + overshoot, so this should be good
    }



    private void deactivateUIElements()
    {
        foreach (GameObject element in MainWindowUIElements)
        {
            element.SetActive(false);
        }

        // The icon is released only if the window is still closed when the delay ends, which
        // covers a reopen before the delay fired.
        if (!on && iconTexture != null)
        {
            PluginIcon.texture = null;
            PluginIconParent.SetActive(false);
            Destroy(iconTexture);
            iconTexture = null;
        }
    }


    public bool IsOn()
    {
        return on;
    }


    public void ResetAnimation()
    {
        // Trigger name used by the animator controller.
        PermissionAnimator.SetTrigger("Reset");
    }


    public bool IsReady()
    {
        // need to wait for config plugin closing too.
        return requestWindowReady && currentlyConfiguringPlugin == null && PlatformHelper.IsDesktop;
    }


    /// <summary>
    /// Set text based on the permission type.
    /// </summary>
    private void initializeUI(APIPermission requestedPermission, string pluginName, string developerName, Texture2D textureForPlugin)
    {
        PermissionAnimator.SetBool("generic", false);

        // Nulls become empty strings so the Format below prints nothing in their place.
        if (pluginName == null) { pluginName = string.Empty; }
        if (developerName == null) { developerName = string.Empty; }

        string t1 = L.GetString("api_permission_info_1");
        string t2 = GetMainText(requestedPermission);
        string t3 = GetLongExplanationText(requestedPermission);





        // The localized intro takes the plugin name as {0} and the developer name as {1}.
        PermissionTextField_1.text = string.Format(t1, pluginName, developerName);
        PermissionTextField_2.text = StringHelper.DarkEmphasis(t2);
        PermissionTextField_3.text = t3;
        WarningTextField.text = L.GetString("c_warning_g");

        // set texts for buttons
        ButtonTextField_OK.text = L.GetString("api_permission_button_allow");
        ButtonTextField_Cancel.text = L.GetString("cancel");

        // Hide the icon first; it is shown again below only if a new texture was decoded.
        PluginIcon.texture = null;
        PluginIconParent.SetActive(false);

        // remove earlier textures
        if (iconTexture != null)
        {
            // Destroy frees the previous prompt's texture, since dropping the reference alone does
            // not free a Texture2D.
            Destroy(iconTexture);
            iconTexture = null;
        }

        if (textureForPlugin != null)
        {
            // The decoded texture now belongs to this window, which destroys it when replaced or
            // after closing.
            iconTexture = textureForPlugin;
            PluginIcon.texture = iconTexture;
            PluginIconParent.SetActive(true);
        }
    }


    private void initializeUI_Generic(string genericTextA, string genericTextB, string genericTopText, string genericButtonText)
    {
        // The animator's generic flag selects the one-button layout.
        PermissionAnimator.SetBool("generic", true);
        


        if (genericTextA == null) { genericTextA = string.Empty; }
        if (genericTextB == null) { genericTextB = string.Empty; }
        if (genericTopText == null) { genericTopText = string.Empty; }
        if (genericButtonText == null) { genericButtonText = string.Empty; }

        PermissionTextField_1.text = genericTextA;
        // The middle field is blanked so text from an earlier permission prompt does not linger.
        PermissionTextField_2.text = string.Empty;
        PermissionTextField_3.text = genericTextB;
        WarningTextField.text = genericTopText;

        ButtonTextField_OK_Generic.text = genericButtonText;
    }




    public void ShowPermissionConfigForPlugin(PluginEntry pluginEntry)
    {
        // While this is set, IsReady is false, so permission prompts wait until the settings list
        // closes.
        currentlyConfiguringPlugin = pluginEntry;

        string pluginName = currentlyConfiguringPlugin.Name;
        string pluginID = currentlyConfiguringPlugin.ID;

        permissionConfigRequest = new MultiSelectionWindowRequest();
        permissionConfigRequest.AllowedItems = -1;
        permissionConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        permissionConfigRequest.ShowAnimationGraph = false;
        permissionConfigRequest.ShowHelp = false;
        permissionConfigRequest.OkButtonTextOverride = L.GetString("done_b_1");
        permissionConfigRequest.HideCancelButton = true;

        permissionConfigRequest.ExplanationString = string.Format(L.GetString("plugin_config_permissions_for"), pluginName);
        permissionConfigRequest.HelpString = null;


        Texture2D texture = TextureHelper.TextureFromStringOrNull(currentlyConfiguringPlugin.IconBase64);
        bool hasTexture = texture != null;
        // The plugin icon goes above the list, together with a flag telling whether one was
        // decoded.
        permissionConfigRequest.IconTextureAboveList = new Tuple<Texture2D, bool, bool>(texture, hasTexture, true);



        // this permission is the only one being shown here now.
        APIPermission p = APIPermission.LoadCustomImagesAsItems;
        // The toggle starts at the current grant, used both as its current and its initial state.
        bool isOn = HasPermission(pluginID, p);
        // The permission value travels as the item's generic data so MultiSelectWindowEvent can
        // read it back when the item is toggled.
        permissionConfigRequest.AddNewItemWithIDFromBuilder()
            .SetFirstLine(GetMainText(p))
            .SetSecondLine(GetSecondaryText(p))
            .SetHelpLine(GetLongExplanationText(p))
            .SetInfoType(GetHelpType(p))
            .SetGenericData(p)
            .SetCurrentlyOn(isOn)
            .SetInitiallyOn(isOn)
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff);

        MultiSelectionWindow.GetInstance().ShowForResult(permissionConfigRequest);
    }





    // multi selection window -- permission management window method
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        // Events for another request, or for an item ID this request does not hold, are ignored.
        if (permissionConfigRequest != null && permissionConfigRequest.TryGetData(id, out MultiSelectionItemData data))
        {
            switch (interaction.InteractionType)
            {
                // nothing necessary here
                case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:
                case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:
                case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:
                case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
                case MultiSelectionRequestUIEntryInteractionType.Item_HelpClicked:
                case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:

                    break;

                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:

                    // Done and Cancel do the same: return to the plugin list, clear the
                    // configuring plugin so prompts can open again, and dispose the request.
                    APIController.ShowPluginManagementList_Config();
                    currentlyConfiguringPlugin = null;
                    permissionConfigRequest.Dispose();

                    break;

                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:

                    APIController.ShowPluginManagementList_Config();
                    currentlyConfiguringPlugin = null;
                    permissionConfigRequest.Dispose();


                    break;

                case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:

                    // Each toggle is saved at once through APIPermissionData, so neither Done nor
                    // Cancel has anything left to apply.
                    APIPermission p = (APIPermission)data.GenericData;
                    APIPermissionData.PermissionChangedForPlugin(currentlyConfiguringPlugin, p, data.CurrentlyOn);

                    break;


                default: break;
            }
        }
    }
}
