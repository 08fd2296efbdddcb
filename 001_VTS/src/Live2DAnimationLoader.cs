/*
 * Loads Live2D motion files into Live2DAnimation objects and lists the motion files under a model.
 * The loader reads the text from disk or from a VNet asset, parses it, and builds both an
 * animation clip and fade data from the parsed file. On any failure it logs and returns null, so
 * callers must handle null.
 */
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Framework.MotionFade;
using System;
using System.IO;
using UnityEngine;

public static class Live2DAnimationLoader
{
    private const string LOG_TAG = "[Live2DAnimationLoader]";

    public const string CubismAnimFileExtension = ".motion3.json";

    public static Live2DAnimation LoadCubismAnimationFromMotion3Json(string animationPath, VNetAssetShareResult vNetAssetToLoadFrom = null)
    {
        try
        {
            string animName = Path.GetFileName(animationPath);

            CubismMotion3Json motion3File = CubismMotion3Json.LoadFrom(
                vNetAssetToLoadFrom == null ? IOHelper.ReadTextFile(animationPath) : IOHelper.ReadVNetAssetFileAsString(vNetAssetToLoadFrom, animationPath));

            return new Live2DAnimation(animName, motion3File, motion3File.ToAnimationClip(false, false, false), CubismFadeMotionData.CreateInstance(motion3File, animName, motion3File.Meta.Duration), false);
        }
        catch (Exception e)
        {
            // animationPath can be null here, so the name falls back to empty and StartsWith stays
            // safe. Names with a leading dot, such as "._idle.motion3.json", get a warning instead
            // of errors.
            string animFileName = animationPath == null ? "" : Path.GetFileName(animationPath);
            if (animFileName.StartsWith(".", StringComparison.Ordinal))
            {
                Debug.LogWarning(LOG_TAG + " Error reading animation file \"" + animationPath + "\". Based on the file name, this is a macOS metadata file. If so, you can safely ignore this error.");
            }
            else
            {
                Debug.LogError(LOG_TAG + " Error reading animation file \"" + animFileName + "\": Not found, invalid JSON or missing values. Path: \"" + animationPath + "\".");
                Debug.LogError(LOG_TAG + " Animation file read error. Reason: " + e.StackTrace);
            }
            
        }

        return null;
    }

    public static string[] FindAllLive2DAnimations(VTubeStudioModel vtsModel)
    {
        string search = "*" + CubismAnimFileExtension;
        // Searches the folder of the model's JSON file and all its subfolders for names ending in
        // the motion extension.
        return Directory.GetFiles(Path.GetDirectoryName(vtsModel.ModelJSON.FilePath), search, SearchOption.AllDirectories);
    }
}
