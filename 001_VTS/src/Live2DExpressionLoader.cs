/*
 * Loads Live2D expression files and lists the ones under a model's folder. The loader reads from
 * disk or from a VNet asset, parses the text and copies the model-customization flag onto the
 * result. On any failure it logs and returns null, so callers must handle null.
 */
using Live2D.Cubism.Framework.Json;
using System;
using System.IO;
using UnityEngine;

public static class Live2DExpressionLoader
{
    private const string LOG_TAG = "[Live2DExpressionLoader]";

    public const string CubismExpressionFileExtension = ".exp3.json";

    public static Live2DExpression LoadCubismExpressionFromExp3Json(string expressionPath, VNetAssetShareResult vNetAssetToLoadFrom = null)
    {
        try
        {
            string expPath = Path.GetFileName(expressionPath);

            CubismExp3Json motion3File = CubismExp3Json.LoadFrom(
                vNetAssetToLoadFrom == null ? IOHelper.ReadTextFile(expressionPath) : IOHelper.ReadVNetAssetFileAsString(vNetAssetToLoadFrom, expressionPath));

            // expPath holds only the file name, not the full path.
            return new Live2DExpression(expPath, motion3File)
            {
                isModelCustomizationExpression = motion3File.IsModelCustomizationExpression
            };
        }
        catch (Exception e)
        {
            Debug.LogError(LOG_TAG + " Error loading expression: \"" + expressionPath + "\". Reason: " + e.Message);
        }

        return null;
    }

    public static string[] FindAllLive2DExpressions(VTubeStudioModel vtsModel)
    {
        string search = "*" + CubismExpressionFileExtension;
        // Searches recursively from the model JSON's folder for names ending in .exp3.json.
        return Directory.GetFiles(Path.GetDirectoryName(vtsModel.ModelJSON.FilePath), search, SearchOption.AllDirectories);
    }
}
