/*
 * Shows and edits the stored settings of the loaded model: its display name, icon, normal idle
 * animation, idle animation for lost tracking with its delay, and two general toggles. Each button
 * opens the shared selection window with a list whose first entry is the localized "none" entry.
 * The result comes back through OnItemSelectionEventOver, which uses the event ID to write the
 * choice into the model JSON, refresh the labels through ValidateData and report the change to the
 * config tab. UpdateModel must run first for a model: it fills the UI, resolves the stored
 * animation names and starts a repeating 0.1 s check that picks which idle animation plays. The
 * model is held in a static field, so all instances and the static icon search share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ModelMetaDataItem : MonoBehaviour
{
    private const string LOG_TAG = "[ModelMetadata]";

    public ItemSelectionWindow itemSelectionWindow;

    public ConfigTab_VTSModel modelConfigTab;

    public TMP_InputField VtsModelName;

    public TextMeshProUGUI VtsModelFileName;
    public TextMeshProUGUI Live2DModelFileName;
    public TextMeshProUGUI AnimationFileName;
    public GameObject AnimationInvalidIndicator;
    public TextMeshProUGUI AnimationFileNameTrackingLost;
    public GameObject AnimationInvalidIndicatorTrackingLost;
    public RawImage ModelIconImage;
    public Texture2D NoIconSelectedTexture;

    public Lean.Gui.LeanToggle WorkshopSharingForbiddenToggle;
    public Lean.Gui.LeanToggle SaveExpressionsToggle;

    /// <summary>
    /// Static, so every instance of this component and FindAllIconsForCurrentModelIfOneIsLoaded see
    /// the same model; UpdateModel replaces it.
    /// </summary>
    private static VTubeStudioModel vtsModel;

    private Texture2D modelIcon;
    /// <summary>
    /// Paths shown in the last icon list, kept so the index returned by the selection window can be
    /// mapped back to a file.
    /// </summary>
    private List<string> iconPaths;

    /// <summary>
    /// The two requested animations are what the UI or JSON asks for; currentAnimation is what was
    /// last sent to the animator, so a switch happens only when they differ.
    /// </summary>
    private Live2DAnimation requestedAnim_simpleIdle;
    private Live2DAnimation requestedAnim_trackingLost;
    private Live2DAnimation currentAnimation;

    /// <summary>
    /// Counts 0.1 s ticks in a row without a face and resets to zero when one is found; the check
    /// loop turns it into elapsed time.
    /// </summary>
    private int consecutiveTimesFaceNotFound = 0;

    /// <summary>
    /// Stored delay clamped to 0–10 seconds, re-read on every tick so edits take effect at once.
    /// </summary>
    private float timeUntilFaceConsideredLostForAnimation;

    /// <summary>
    /// Four separate IDs let the single OnItemSelectionEventOver callback tell which list produced
    /// a result.
    /// </summary>
    private readonly string AnimationSelectionEventID = ItemSelectionWindow.EventID("IdleAnimation");
    private readonly string AnimationSelectionTrackingLostEventID = ItemSelectionWindow.EventID("IdleAnimationTrackingLost");
    private readonly string AnimationSelectionTrackingLostTimeEventID = ItemSelectionWindow.EventID("IdleAnimationTrackingLostTime");
    private readonly string IconSelectionEventID = ItemSelectionWindow.EventID("VTSModelIcon");

    /// <summary>
    /// True only while UpdateModel fills the toggles, so the toggle setters skip reporting a config
    /// change during that time.
    /// </summary>
    private bool initializing = false;
    
    /// <summary>
    /// Builds the icon list from the .png/.jpg files in the model's folder and opens the selection
    /// window; does nothing without a model.
    /// </summary>
    public void ClickedIconSelectionButton()
    {
        if (vtsModel == null)
        {
            return;
        }
        
        // The filtered list is kept in the field because the selection result is later used as an
        // index into it.
        iconPaths = FindAllIconsForCurrentModelIfOneIsLoaded()
            .Where(p => !Path.GetFileName(p).StartsWith("texture_", true, System.Globalization.CultureInfo.InvariantCulture))
            .ToList();
        List<ItemSelectionWindowEntry> selectableEntries = new List<ItemSelectionWindowEntry>();

        ItemSelectionWindowEntry entryNone = new ItemSelectionWindowEntry()
        {
            title = L.GetString("no_list_entry"),
            selectable = true,
            preSelected = false
        };
        selectableEntries.Add(entryNone);
        
        foreach (string iconFile in iconPaths)
        {
            string iconFileName = Path.GetFileName(iconFile);
            // Files starting with "texture_" (any case) are left out of the list. iconPaths already
            // excludes them, so the list index stays in step with the iconPaths index.
            if (!iconFileName.StartsWith("texture_", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                ItemSelectionWindowEntry item = new ItemSelectionWindowEntry()
                {
                    title = iconFileName,
                    selectable = true,
                    preSelected = false
                };
                
                selectableEntries.Add(item);
            }
        }


        string explanationText = L.GetString("select_icon_explanation_text");
        
        itemSelectionWindow.ShowForResult(IconSelectionEventID, explanationText, selectableEntries, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }
    
    /// <summary>
    /// Lists the model's animations by base name for either the normal or the tracking-lost idle
    /// slot; returns early if there is no model or animation dictionary.
    /// </summary>
    public void ClickedAnimationSelectionButton(bool isTrackingLostIdleAnimation)
    {
        if (vtsModel == null || vtsModel.Animations == null)
        {
            return;
        }
        
        Dictionary<string, Live2DAnimation> avaiableAnimations = vtsModel.Animations;

        List<ItemSelectionWindowEntry> selectableEntries = new List<ItemSelectionWindowEntry>();

        ItemSelectionWindowEntry entryNone = new ItemSelectionWindowEntry()
        {
            title = L.GetString("no_list_entry"),
            selectable = true,
            preSelected = false
        };
        selectableEntries.Add(entryNone);
        
        foreach (KeyValuePair<string, Live2DAnimation> entry in avaiableAnimations)
        {
            // The extension is stripped twice, so a key such as "idle.motion3.json" becomes
            // "idle.motion3" and then "idle"; OnItemSelectionEventOver appends ".motion3.json"
            // again to find the key.
            string entryKey = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(entry.Key));
            ItemSelectionWindowEntry item = new ItemSelectionWindowEntry()
            {
                title = entryKey,
                selectable = true,
                preSelected = false
            };
                
            selectableEntries.Add(item);
        }
        
        string explanationText = isTrackingLostIdleAnimation ? L.GetString("select_animation_explanation_text_tl") : L.GetString("select_animation_explanation_text");
        string eventID = isTrackingLostIdleAnimation ? AnimationSelectionTrackingLostEventID : AnimationSelectionEventID;
        itemSelectionWindow.ShowForResult(eventID, explanationText, selectableEntries, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    private void ShowTrackingLostAnimationTimeSelectionList()
    {
        if (vtsModel == null)
        {
            return;
        }

        List<ItemSelectionWindowEntry> selectableEntries = new List<ItemSelectionWindowEntry>();

        // Builds 21 entries, 0.0 to 10.0 seconds in 0.5 s steps, which matches the 0–10 clamp in
        // ValidateData.
        for (int i = 0; i <= 20; i++)
        {
            ItemSelectionWindowEntry item = new ItemSelectionWindowEntry()
            {
                title = (i * 0.5f).ToString("0.0") + " " + L.GetString("time_seconds_general_e"),
                selectable = true,
                preSelected = false
            };
                    
            selectableEntries.Add(item);
        }

        string explanationText = L.GetString("select_seconds_until_tracking_lost_idle");
        itemSelectionWindow.ShowForResult(AnimationSelectionTrackingLostTimeEventID, explanationText, selectableEntries, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Handles every selection window result; failed or cancelled results are ignored, and the
    /// event ID picks the field that is changed.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (success)
        {
            if (AnimationSelectionEventID.Equals(eventID))
            {
                // Choosing the entry whose title equals the localized "none" string clears the
                // slot instead of looking up a file.
                if (!selectedString.Equals(L.GetString("no_list_entry")))
                {
                    string fileName = selectedString + ".motion3.json";   
                    SwitchToAnimation(fileName);
                }
                else
                {
                    RemoveAnimation();
                }
            }
            
            if (AnimationSelectionTrackingLostEventID.Equals(eventID))
            {
                if (!selectedString.Equals(L.GetString("no_list_entry")))
                {
                    string fileName = selectedString + ".motion3.json";   
                    SwitchToAnimationTrackingLost(fileName);
                }
                else
                {
                    RemoveAnimationTrackingLost();
                }
                
                // Picking a tracking-lost animation, including "none", always opens the delay list
                // next, so the delay is chosen right after the animation.
                ShowTrackingLostAnimationTimeSelectionList();
            }
            
            if (IconSelectionEventID.Equals(eventID))
            {
                if (!selectedString.Equals(L.GetString("no_list_entry")))
                {
                    // Subtract one for the leading "none" entry.
                    int iconPathID = selectedID - 1;
                    // For example, selectedID 3 picks iconPaths[2].
                    UseIcon(iconPaths[iconPathID], selectedString, true);
                }
                else
                {
                    RemoveIcon();
                }
            }

            if (AnimationSelectionTrackingLostTimeEventID.Equals(eventID))
            {
                if (vtsModel != null)
                {
                    // The index maps back to seconds, so entry 7 gives 7 × 0.5 = 3.5 s.
                    TimeUntilFaceLostAnimationChanged(selectedID * 0.5f);
                }
            }
        }
    }
    
    /// <summary>
    /// Needs GeneralSettings to exist, which UpdateModel ensures; ValidateData then clamps the
    /// value and rewrites the "[x.x]" prefix on the label.
    /// </summary>
    private void TimeUntilFaceLostAnimationChanged(float newTime)
    {
        vtsModel.ModelJSON.GeneralSettings.TimeUntilTrackingLostIdleAnimation = newTime;
        
        ValidateData();
        modelConfigTab.ModelConfigChanged();
    }

    /// <summary>
    /// Called from ordinary UI toggle event.
    /// </summary>
    /// <param name="disable"></param>
    public void SetDisableWorkshopSharing(bool disable)
    {
        // Creates GeneralSettings on demand, because a toggle event can arrive before any other
        // code has created it.
        if (vtsModel.ModelJSON.GeneralSettings == null)
        {
            vtsModel.ModelJSON.GeneralSettings = new GeneralSettings();
        }

        vtsModel.ModelJSON.GeneralSettings.WorkshopSharingForbidden = disable;

        if (!initializing)
        {
            modelConfigTab.ModelConfigChanged();
        }
    }

    /// <summary>
    /// Called from ordinary UI toggle event.
    /// </summary>
    /// <param name="saveExpressions"></param>
    public void SetSaveActiveExpressions(bool saveExpressions)
    {
        if (vtsModel.ModelJSON.GeneralSettings == null)
        {
            vtsModel.ModelJSON.GeneralSettings = new GeneralSettings();
        }

        vtsModel.ModelJSON.GeneralSettings.EnableExpressionSaving = saveExpressions;
        
        vtsModel.ExpressionMixer.ToggledSaveExpressions();
        
        Debug.Log(LOG_TAG + " " + "Active Expressions will" + (saveExpressions ? " " : " not ") + "be saved for the loaded main model.");

        if (!initializing)
        {
            modelConfigTab.ModelConfigChanged();
        }
    }

    /// <summary>
    /// Stores the icon file name in the JSON and shows the image read from disk; writeToModel is
    /// false when loading, so opening a model does not count as a change.
    /// </summary>
    private void UseIcon(string iconPath, string iconFileName, bool writeToModel)
    {
        vtsModel.ModelJSON.FileReferences.Icon = iconFileName;
        
        // The old texture is destroyed only when the placeholder is not on display, so the shared
        // placeholder asset is never destroyed.
        if (ModelIconImage.texture != NoIconSelectedTexture)
        {
            Destroy(modelIcon);            
        }

        // The 1×1 size is temporary, because Texture2D.LoadImage resizes the texture to the
        // decoded PNG or JPG.
        modelIcon = new Texture2D(1, 1);

        // ReadAllBytes throws if the file was removed since the list was built.
        byte[] fileData = System.IO.File.ReadAllBytes(iconPath);
        modelIcon.LoadImage(fileData);

        ModelIconImage.texture = modelIcon;
        
        if (writeToModel)
        {
            ValidateData();
            modelConfigTab.ModelConfigChanged();
        }
    }

    private void RemoveIcon()
    {
        vtsModel.ModelJSON.FileReferences.Icon = string.Empty;

        // Same rule as in UseIcon: only a texture this component created is destroyed.
        if (ModelIconImage.texture != NoIconSelectedTexture)
        {
            Destroy(modelIcon);            
        }
        
        ModelIconImage.texture = NoIconSelectedTexture;
        
        ValidateData();
        modelConfigTab.ModelConfigChanged();
    }

    /// <summary>
    /// Looks the animation up by its name, so the name must equal a key of the model's Animations
    /// dictionary; null clears the normal idle slot.
    /// </summary>
    public void NormalIdleAnimationSwitchTriggeredByHotkey(Live2DAnimation newIdleAnimation)
    {
        if (newIdleAnimation != null)
        {
            SwitchToAnimation(newIdleAnimation.name);
        }
        else
        {
            RemoveAnimation();
        }
    }

    /// <summary>
    /// The label is set first, then the dictionary indexer, which throws if the name is not a key,
    /// and then the JSON and the requested animation; the check loop does the actual switch.
    /// </summary>
    private void SwitchToAnimation(string selectedAnimationName)
    {
        AnimationFileName.text = selectedAnimationName;
        Live2DAnimation selectedAnimation = vtsModel.Animations[selectedAnimationName];

        vtsModel.ModelJSON.FileReferences.IdleAnimation = selectedAnimationName;
        requestedAnim_simpleIdle = selectedAnimation;

        ValidateData();
        modelConfigTab.ModelConfigChanged();
    }

    private void SwitchToAnimationTrackingLost(string selectedAnimationName)
    {
        AnimationFileNameTrackingLost.text = selectedAnimationName;
        Live2DAnimation selectedAnimation = vtsModel.Animations[selectedAnimationName];

        vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost = selectedAnimationName;
        requestedAnim_trackingLost = selectedAnimation;
        
        ValidateData();
        modelConfigTab.ModelConfigChanged();
    }

    private void RemoveAnimation()
    {
        AnimationFileName.text = string.Empty;
        vtsModel.ModelJSON.FileReferences.IdleAnimation = string.Empty;
        requestedAnim_simpleIdle = null;
        
        ValidateData();
        modelConfigTab.ModelConfigChanged();
    }

    private void RemoveAnimationTrackingLost()
    {
        AnimationFileNameTrackingLost.text = string.Empty;
        vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost = string.Empty;
        requestedAnim_trackingLost = null;
        
        ValidateData();
        modelConfigTab.ModelConfigChanged();
    }
    
    /// <summary>
    /// Called on each name edit and stores the text as entered.
    /// </summary>
    public void ModelNameUpdated(string newModelName)
    {
        vtsModel.ModelJSON.Name = newModelName;
        modelConfigTab.ModelConfigChanged();
    }

    /// <summary>
    /// Switches the panel to a new model, or to none, and restarts the idle-animation loop for it.
    /// </summary>
    public void UpdateModel(VTubeStudioModel newModel)
    {
        // Stops the loop for the previous model before the static field is replaced.
        CancelInvoke("IdleAnimationChangeCheckLoop");

        vtsModel = newModel;
        
        // With no model the method returns here, so the loop stays stopped and the UI keeps its
        // old values.
        if (!vtsModel)
        {
            return;
        }

        initializing = true;
        
        VtsModelFileName.text = Path.GetFileName(vtsModel.ModelJSON.FilePath);
        Live2DModelFileName.text = vtsModel.ModelJSON.FileReferences.Model;
        VtsModelName.text = vtsModel.ModelJSON.Name;

        bool isIdleAnimationSet = StringHelper.IsNotNullOrEmpty(vtsModel.ModelJSON.FileReferences.IdleAnimation);
        bool isTrackingLostIdleAnimationSet = StringHelper.IsNotNullOrEmpty(vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost);

        AnimationFileName.text = vtsModel.ModelJSON.FileReferences.IdleAnimation;
        AnimationFileNameTrackingLost.text = vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost;

        // An icon is loaded only if a matching file is found on disk; otherwise ValidateData later
        // shows the placeholder.
        string iconPath = CheckIfIconWithNameExists(vtsModel.ModelJSON.FileReferences.Icon);
        
        if (StringHelper.IsNotNullOrEmpty(iconPath))
        {
            UseIcon(iconPath, vtsModel.ModelJSON.FileReferences.Icon, false);
        }

        // Clearing currentAnimation makes the first loop tick call PlayAnimation for the new model
        // even if the same animation object is requested.
        requestedAnim_simpleIdle = null;
        requestedAnim_trackingLost = null;
        currentAnimation = null;
        
        // ContainsKey throws on null, so the lookup only runs when the stored name is set.
        if (isTrackingLostIdleAnimationSet && vtsModel.Animations.ContainsKey(vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost))
        {
            requestedAnim_trackingLost = isTrackingLostIdleAnimationSet ? vtsModel.Animations[vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost] : null;
        }

        if (isIdleAnimationSet && vtsModel.Animations.ContainsKey(vtsModel.ModelJSON.FileReferences.IdleAnimation))
        {
            requestedAnim_simpleIdle = isIdleAnimationSet ? vtsModel.Animations[vtsModel.ModelJSON.FileReferences.IdleAnimation] : null;
        }

        // Runs before the toggles are set, so GeneralSettings is created here if it is missing.
        if (vtsModel.ModelJSON.GeneralSettings == null)
        {
            vtsModel.ModelJSON.GeneralSettings = new GeneralSettings();
        }
        // ValidateData replaces null names with empty strings and colors the labels before the
        // loop starts reading them.
        ValidateData();
        // Ticks every 0.1 s, starting 0.1 s from now; the loop's time math assumes this interval.
        InvokeRepeating("IdleAnimationChangeCheckLoop", 0.1F, 0.1F);
        
        // The toggles are set while initializing is still true, so their setters do not report a
        // config change.
        WorkshopSharingForbiddenToggle.On = vtsModel.ModelJSON.GeneralSettings != null && vtsModel.ModelJSON.GeneralSettings.WorkshopSharingForbidden;
        SaveExpressionsToggle.On = vtsModel.ModelJSON.GeneralSettings != null && vtsModel.ModelJSON.GeneralSettings.EnableExpressionSaving;
        
        initializing = false;
    }

    /// <summary>
    /// Each tick decides whether the face counts as lost and starts a coroutine that switches the
    /// idle animation if needed.
    /// </summary>
    private void IdleAnimationChangeCheckLoop()
    {
        if (vtsModel == null)
        {
            return;
        }

        bool isFaceFound = FaceFoundChecker.FaceCurrentlyFound();

        if (!isFaceFound)
        {
            consecutiveTimesFaceNotFound++;
        }
        else
        {
            consecutiveTimesFaceNotFound = 0;
        }

        // A missing GeneralSettings counts as a delay of 0.
        timeUntilFaceConsideredLostForAnimation = vtsModel.ModelJSON.GeneralSettings != null ? Mathf.Clamp(vtsModel.ModelJSON.GeneralSettings.TimeUntilTrackingLostIdleAnimation, 0, 10) : 0;

        // A missed face still counts as found for a grace period. With a delay of 1.0 s, miss 11
        // gives 1.11 < 1.2 and stays "found", while miss 12 gives 1.21 and switches; with a delay
        // of 0, the switch comes at the second miss (0.21 ≥ 0.2).
        if (!isFaceFound)
        {
            if (timeUntilFaceConsideredLostForAnimation == 0
                && consecutiveTimesFaceNotFound * 0.1f + 0.01f < timeUntilFaceConsideredLostForAnimation)
            {
                isFaceFound = true;
            }
            else if (consecutiveTimesFaceNotFound * 0.1f + 0.01f < timeUntilFaceConsideredLostForAnimation + 0.2f)
            {
                isFaceFound = true;
            }
        }
        
        if (isFaceFound)
        {
            StartCoroutine(checkAndSwitch_NormalIdle());
        }
        else
        {
            StartCoroutine(checkAndSwitch_TrackingLostIdle());
        }
    }

    /// <summary>
    /// Waits for the end of the frame, then plays the normal idle animation only if a different one
    /// is playing, so the 0.1 s ticks do not restart it.
    /// </summary>
    private IEnumerator<WaitForEndOfFrame> checkAndSwitch_NormalIdle()
    {
        yield return new WaitForEndOfFrame();
        
        Live2DAnimation wantedAnimation = requestedAnim_simpleIdle;
        
        if (currentAnimation != wantedAnimation)
        {
            // Passes false when returning to the normal idle animation; the tracking-lost
            // coroutine passes true.
            vtsModel.ModelAnimator.TrackingRegainedStoreAllParameterValues(false);
            vtsModel.ModelAnimator.PlayAnimation(vtsModel, wantedAnimation, Live2DAnimationType.IdleAnimation, false);
            currentAnimation = wantedAnimation;
        }
    }
    
    private IEnumerator<WaitForEndOfFrame> checkAndSwitch_TrackingLostIdle()
    {
        yield return new WaitForEndOfFrame();
        
        Live2DAnimation wantedAnimation = requestedAnim_trackingLost;
        // Without a tracking-lost animation, the normal idle animation is used, so losing tracking
        // changes nothing in that case.
        if (wantedAnimation == null)
        {
            wantedAnimation = requestedAnim_simpleIdle;
        }
        
        if (currentAnimation != wantedAnimation)
        {
            vtsModel.ModelAnimator.TrackingRegainedStoreAllParameterValues(true);
            vtsModel.ModelAnimator.PlayAnimation(vtsModel, wantedAnimation, Live2DAnimationType.IdleAnimation, false);
            currentAnimation = wantedAnimation;
        }
    }

    /// <summary>
    /// Clamps the delay, replaces null file names with empty strings, colors the animation labels
    /// by whether their names exist as animation keys, and falls back to the placeholder icon. It
    /// needs a model with GeneralSettings set.
    /// </summary>
    public void ValidateData()
    {
        vtsModel.ModelJSON.GeneralSettings.TimeUntilTrackingLostIdleAnimation =
            Mathf.Clamp(vtsModel.ModelJSON.GeneralSettings.TimeUntilTrackingLostIdleAnimation, 0, 10);

        FileReferences fileRef = vtsModel.ModelJSON.FileReferences;
        // Null names become empty strings so that ContainsKey below and the other readers never
        // get null.
        fileRef.IdleAnimationWhenTrackingLost = fileRef.IdleAnimationWhenTrackingLost == null ? string.Empty : fileRef.IdleAnimationWhenTrackingLost;
        fileRef.IdleAnimation = fileRef.IdleAnimation == null ? string.Empty : fileRef.IdleAnimation;
        fileRef.Icon = fileRef.Icon == null ? string.Empty : fileRef.Icon;
        
        bool isIdleAnimFileNameSetButDoesNotExist = !vtsModel.Animations.ContainsKey(vtsModel.ModelJSON.FileReferences.IdleAnimation);
        bool isTLIdleAnimFileNameSetButDoesNotExist = !vtsModel.Animations.ContainsKey(vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost);
        
        AnimationFileName.color = isIdleAnimFileNameSetButDoesNotExist ? Colors.Color.TextInvalid : Colors.Color.TextValid;
        AnimationInvalidIndicator.SetActive(isIdleAnimFileNameSetButDoesNotExist);
        
        AnimationFileNameTrackingLost.color = isTLIdleAnimFileNameSetButDoesNotExist ? Colors.Color.TextInvalid : Colors.Color.TextValid;
        AnimationInvalidIndicatorTrackingLost.SetActive(isTLIdleAnimFileNameSetButDoesNotExist);

        // The label is rebuilt from the stored file name, not from its current text, so repeated
        // calls replace the gray "[x.x]" prefix instead of stacking it; e.g. a delay of 2.5 gives
        // "[2.5] " before the name.
        if (AnimationFileNameTrackingLost.text != null && !StringHelper.IsNullOrEmptyOrWhitespace(AnimationFileNameTrackingLost.text))
        {
            AnimationFileNameTrackingLost.text = "<color=#666666>[" + string.Format("{0:0.0}", vtsModel.ModelJSON.GeneralSettings.TimeUntilTrackingLostIdleAnimation) + "]</color> " + vtsModel.ModelJSON.FileReferences.IdleAnimationWhenTrackingLost;
        }

        bool isIconFileNameSet = StringHelper.IsNotNullOrEmpty(vtsModel.ModelJSON.FileReferences.Icon);
        // CheckIfIconWithNameExists returns null both for an empty name and for a name with no
        // matching file, so either case shows the placeholder.
        bool isIconFileNameSetButDoesNotExist = CheckIfIconWithNameExists(vtsModel.ModelJSON.FileReferences.Icon) == null;

        ModelIconImage.texture = isIconFileNameSetButDoesNotExist ? NoIconSelectedTexture : ModelIconImage.texture;
    }

    /// <summary>
    /// Returns the full paths of the .png and .jpg files (extension matched in any case) in the top
    /// level of the folder that holds the model JSON; returns an empty list if no model is loaded.
    /// </summary>
    public static List<string> FindAllIconsForCurrentModelIfOneIsLoaded()
    {
        if (vtsModel == null || vtsModel.ModelJSON == null)
        {
            return new List<string>();
        }
        
        return Directory.EnumerateFiles(Directory.GetParent(vtsModel.ModelJSON.FilePath).FullName, "*.*", SearchOption.TopDirectoryOnly)
            .Where(s => s.EndsWith(".png", true, System.Globalization.CultureInfo.InvariantCulture) || s.EndsWith(".jpg", true, System.Globalization.CultureInfo.InvariantCulture))
            .ToList();
    }

    /// <summary>
    /// Returns the full path of the icon file matching the stored name, or null if the name is
    /// empty or nothing matches.
    /// </summary>
    private string CheckIfIconWithNameExists(string iconFileName)
    {
        if (StringHelper.IsNullOrEmpty(iconFileName))
        {
            return null;
        }
        
        List<string> iconPaths = FindAllIconsForCurrentModelIfOneIsLoaded();

        // Looks first of full name equals and then just at the end of the full file name (To find file names and full ones).

        foreach (string icon in iconPaths)
        {
            string fileNameWithExtension = Path.GetFileName(icon);

            if (fileNameWithExtension != null && fileNameWithExtension.Equals(iconFileName, StringComparison.InvariantCulture))
            {
                return icon;
            }
        }

        // The second pass is a case-sensitive suffix test, so a stored "Icon.png" can also match a
        // file named "MyIcon.png" when no exact name exists.
        foreach (string icon in iconPaths)
        {
            if (icon.EndsWith(iconFileName, false, System.Globalization.CultureInfo.InvariantCulture))
            {
                return icon;
            }
        }

        return null;
    }
}
