using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fixes the "Color Halo" on Cubism models.
/// May take several minutes, but only has to be done once.
/// </summary>
public class CubismFixTextureAlpha : MonoBehaviour
{
    public ItemSelectionWindow itemSelectionWindow;
    /// <summary>
    /// Lets OnItemSelectionEventOver tell this dialog's answer apart from other selection events.
    /// </summary>
    private string textureFixEventID = ItemSelectionWindow.EventID("FixTextureAlphaEvent");

    /// <summary>
    /// Only asks for confirmation; the repair runs once the user answers yes.
    /// </summary>
    public void FixTextureAlpha()
    {
        // Don't use on smartphones, it's not highly tested and there's no Texture Repair UI here anyway.
        if (PlatformHelper.IsSmartphone) return;

        string promptText = L.GetString("fix_texture_alpha_ask");
        itemSelectionWindow.ShowForResult(textureFixEventID, promptText, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO);
    }

    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        // Don't use on smartphones, it's not highly tested and there's no Texture Repair UI here anyway.
        if (PlatformHelper.IsSmartphone) return;

        // Answers to other dialogs pass through here too and must be ignored.
        if (!this.textureFixEventID.Equals(eventID)) return;

        if (success)
        {
            RunTextureFix();
        }
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        // Only the presence of a model and a desktop platform are checked.
        bool isModelCubism = (loadedModel != null) && PlatformHelper.IsDesktop;
        this.gameObject.SetActive(isModelCubism);
    }

    /// <summary>
    /// Runs on the calling thread, so the app blocks until Reload returns.
    /// </summary>
    private void RunTextureFix()
    {
        Debug.Log("Applying texture alpha bleed (expanding color channels).");
        var replacer = FindFirstObjectByType<CubismTextureReplacer>();
        if (replacer == null)
        {
            Debug.LogError("Failed to replace textures, CubismTextureReplacer not found.");
            return;
        }

        try
        {
            Debug.Log("Starting texture transparency repair process." +
                "This may take several minutes but only has to be done once.");
            DateTime timeStart = DateTime.Now;
            replacer.Reload(true);
            DateTime timeEnd = DateTime.Now;
            var span = (timeEnd - timeStart);
            // The 2 s are added to the logged figure only, which is then truncated. A 37.8 s
            // reload logs "39 seconds".
            var wait = 2.0; // show done message a little later
            var totalTime = span.TotalSeconds + wait;
            Debug.Log($"Done repairing texture transparency. This took {(int)totalTime} seconds.");
        }
        catch (Exception)
        {
            Debug.LogError($"Failed to replace texture and/or apply alpha bleed.");
            // Rethrown after logging so callers still see the original exception.
            throw;
        }
    }
}
