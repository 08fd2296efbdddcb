using System.IO;
using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using UnityEngine;

/// <summary>
/// Reads a loaded model's textures from its folder again and hands them to its art mesh renderers.
/// </summary>
public class CubismTextureReplacer : MonoBehaviour
{
    private const string LOG_TAG = "[CubismTextureReplacer]";

    public void Reload(bool showPopupOnSuccess)
    {
        VTubeStudioModel vtsModel = GetComponent<VTubeStudioModel>();
        if (vtsModel == null || vtsModel.Live2DModelJson == null || vtsModel.Live2DModel == null)
        {
            Debug.LogError($"{LOG_TAG} No loaded model to reload textures for.");
            return;
        }

        string basePath = Path.GetDirectoryName(vtsModel.Live2DModelJson.AssetPath);
        string[] files = vtsModel.Live2DModelJson.FileReferences.Textures ?? new string[0];
        Texture2D[] textures = new Texture2D[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
            textures[i] = IOHelper.ReadTexture2D(Path.Combine(basePath, files[i]));
        }

        foreach (CubismDrawable drawable in vtsModel.Live2DModel.Drawables)
        {
            CubismRenderer renderer = drawable.GetComponent<CubismRenderer>();
            if (renderer != null && drawable.TextureIndex >= 0 && drawable.TextureIndex < textures.Length)
            {
                renderer.MainTexture = textures[drawable.TextureIndex];
            }
        }

        string message = $"Reloaded {textures.Length} texture(s) of model \"{vtsModel.ModelJSON?.Name}\".";
        Debug.Log($"{LOG_TAG} {message}");
        if (showPopupOnSuccess)
        {
            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(message);
        }
    }
}
