/*
 * When a model is loaded, this adds an ArtMeshColorTint component to each child of the model's
 * first child named "drawables", keeps those tints in a list, and resets their multiply and screen
 * colors. The plugin API methods then use that list: tint requests go to each ArtMesh that matches
 * any selector, and session disconnects are passed to every tint. While no model is loaded, the
 * query methods return zero or an empty list; otherwise they read static counters on
 * ArtMeshColorTint. ModelLoaded must run first, because it fills the list and sets vtsModel, which
 * every other method checks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls all ArtMeshColorTint components of a Live2D model, allowing tinting the whole model at once.
/// Also handles tinting from our plugin API.
/// </summary>
public class Live2DModelColorController : MonoBehaviour
{
    private const string LOG_TAG = "[Live2DModelColorController]";

    /// <summary>
    /// Null while no model is loaded; the API methods check it before touching colorTints or the
    /// ArtMeshColorTint counters.
    /// </summary>
    private VTubeStudioModel vtsModel;

    [HideInInspector]
    public ScreenColorOverlay overlay;

    /// <summary>
    /// Holds only the tints made by the latest ModelLoaded call, so tints from an earlier model are
    /// never addressed again.
    /// </summary>
    private List<ArtMeshColorTint> colorTints = new List<ArtMeshColorTint>();

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        // Reset and clear any old Cubism ArtMesh related logic if a Live2D model was unloaded
        ArtMeshColorTint.Reset();
        // This runs before the null check, so unloading a model also empties the list.
        colorTints.Clear();

        if (loadedModel == null)
        {
            vtsModel = null;
            return;
        }

        // A Live2D model was loaded, create ArtMesh tinters
        vtsModel = loadedModel;
        foreach (Transform childTransform in vtsModel.transform)
        {
            // The name match ignores case, and the break below stops the search after the first
            // match, so any later "drawables" child is ignored.
            if (childTransform.name.ToLowerInvariant().Equals("drawables"))
            {
                foreach (Transform drawableTransform in childTransform.transform)
                {
                    ArtMeshColorTint artMeshColorTint = drawableTransform.gameObject.AddComponent<ArtMeshColorTint>();
                    artMeshColorTint.vtsModel = vtsModel;
                    // Each tint keeps the overlay reference it gets here, so overlay must be set
                    // before a model loads.
                    artMeshColorTint.ScreenColor = overlay;
                    artMeshColorTint.UpdateIgnoreSceneLightingState();

                    colorTints.Add(artMeshColorTint);
                }
                break;
            }
        }

        // Reset color tint settings to default values for ArtMeshes
        ArtMeshColorTint.SetMultiplyAndScreenColors(loadedModel, 0);

        // Logging and debugging
        int numUniqueTags = ArtMeshColorTint.GetTagCounter();
        Debug.Log($"{LOG_TAG} Initialized Cubism ArtMesh tinters for {ArtMeshColorTint.GetArtMeshCounter()} ArtMeshes " + $"with {numUniqueTags} unique tag{StringHelper.Plural(numUniqueTags)}.");
        if (numUniqueTags > 0)
        {
            string tagsList = string.Join(", ", ArtMeshColorTint.GetUniqueArtMeshTags());
            Debug.Log($"{LOG_TAG} Available ArtMesh tags: {tagsList}");
        }
    }

    [Plugin.API.APISafe("SessionDisconnected()", "Plugin.API.Interface.ColorTintEndpoints")]
    public void SessionDisconnected(string sessionID)
    {
        if (vtsModel != null)
        {
            foreach (ArtMeshColorTint artMeshColorTint in colorTints)
            {
                artMeshColorTint.SessionDisconnected(sessionID);
            }
        }
    }


    [Plugin.API.APISafe("SetTintFromRequest()", "Plugin.API.Interface.ColorTintEndpoints")]
    public int SetTintFromRequest(Color32 tintColor, float lightingMixValue,
                                  bool tintAll, bool rainbowMode, int[] artMeshNumber,
                                  string[] nameExact, string[] nameContains, string[] tagExact, string[] tagContains, string sessionID)
    {
        int numAreasTinted = 0;
        if (vtsModel != null)
        {
            foreach (ArtMeshColorTint artMeshColorTint in colorTints)
            {
                // Only apply color change if ArtMesh should be tinted
                bool shouldTint = tintAll ||
                                  artMeshColorTint.MatchesArtMeshNumberExact(artMeshNumber) ||
                                  artMeshColorTint.MatchesNameExact(nameExact) ||
                                  artMeshColorTint.MatchesNameContains(nameContains) ||
                                  artMeshColorTint.MatchesTagExact(tagExact) ||
                                  artMeshColorTint.MatchesTagContains(tagContains);
                if (shouldTint)
                {
                    artMeshColorTint.SetTintFromAPI(tintColor, lightingMixValue, rainbowMode, sessionID);
                    ++numAreasTinted;
                }
            }
        }
        // This is the number of ArtMeshes tinted, or 0 when no model is loaded.
        return numAreasTinted;
    }

    [Plugin.API.APISafe("GetNumberOfArtMeshes()", "Plugin.API.Interface.ColorTintEndpoints")]
    public int GetNumberOfArtMeshes()
    {
        if (vtsModel == null) return 0;
        return ArtMeshColorTint.GetArtMeshCounter();
    }

    [Plugin.API.APISafe("GetArtMeshIDs()", "Plugin.API.Interface.ColorTintEndpoints")]
    public List<string> GetArtMeshIDs()
    {
        if (vtsModel == null) return new List<string>();
        return ArtMeshColorTint.GetUniqueArtMeshIDs();
    }

    [Plugin.API.APISafe("GetNumberOfArtTags()", "Plugin.API.Interface.ColorTintEndpoints")]
    public int GetNumberOfArtTags()
    {
        if (vtsModel == null) return 0;
        return ArtMeshColorTint.GetTagCounter();
    }

    [Plugin.API.APISafe("GetArtMeshTags()", "Plugin.API.Interface.ColorTintEndpoints")]
    public List<string> GetArtMeshTags()
    {
        if (vtsModel == null) return new List<string>();
        return ArtMeshColorTint.GetUniqueArtMeshTags();
    }

    public static string GetUITextForScreenMultiplyOverlayPresetHotkey(ColorScreenMultiplySetting screenMultiplyPreset)
    {
        // A null preset, a null color list and an empty list all show "-"; otherwise the text is
        // built from the count of ArtMesh color entries.
        if (screenMultiplyPreset == null ||
            screenMultiplyPreset.ArtMeshMultiplyAndScreenColors == null ||
            screenMultiplyPreset.ArtMeshMultiplyAndScreenColors.Count <= 0)
        {
            return "-";
        }
        else
        {
            return string.Format(L.GetString("artmesh_count_x_m"), screenMultiplyPreset.ArtMeshMultiplyAndScreenColors.Count.ToString());
        }
    }
}
