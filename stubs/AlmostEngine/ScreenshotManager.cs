// Stand-in for the screenshot package (AlmostEngine.Screenshot): its manager component with the capture settings
// (cameras, resolutions, export folder) and the preview canvas of its extras. Export writes each active
// resolution's texture as a PNG into the configured folder; sharing has no host here and does nothing.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace AlmostEngine.Screenshot
{
    public partial class ScreenshotManager : MonoBehaviour
    {
        public ScreenshotConfig m_Config = new ScreenshotConfig();

        public void ClearCache()
        {
            foreach (ScreenshotResolution resolution in m_Config.m_Resolutions)
            {
                resolution.m_Texture = null;
            }
        }
    }

    public partial class ScreenshotConfig
    {
        public List<ScreenshotCamera> m_Cameras = new List<ScreenshotCamera> { new ScreenshotCamera(), new ScreenshotCamera() };
        public List<ScreenshotResolution> m_Resolutions = new List<ScreenshotResolution> { new ScreenshotResolution() };
        public bool m_RecomputeAlphaLayer;
        public string m_ShareText;
        public string m_ShareSubject;
        public string m_ShareTitle;
        public string m_DestinationFolder;

        public ScreenshotResolution GetFirstActiveResolution() => m_Resolutions.Find(r => r.m_Active);

        public List<ScreenshotResolution> GetActiveResolutions() => m_Resolutions.FindAll(r => r.m_Active);

        public string GetPath() => string.IsNullOrEmpty(m_DestinationFolder) ? Path.Combine(Application.persistentDataPath, "Screenshots") : m_DestinationFolder;

        public void ExportToFiles(List<ScreenshotResolution> resolutions)
        {
            Directory.CreateDirectory(GetPath());
            foreach (ScreenshotResolution resolution in resolutions)
            {
                if (resolution.m_Texture != null)
                {
                    string file = Path.Combine(GetPath(), "Screenshot_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "_" + resolution.m_Width + "x" + resolution.m_Height + ".png");
                    File.WriteAllBytes(file, resolution.m_Texture.EncodeToPNG());
                }
            }
        }

        public void ShareAll()
        {
        }
    }

    public partial class ScreenshotCamera
    {
        public enum CustomSettings
        {
            IGNORE_BASE,
            APPLY_BASE
        }

        public bool m_Active = true;
        public CustomSettings m_ClearSettings;
        public CameraClearFlags m_ClearFlags;
        public Color m_BackgroundColor;
        public Camera m_Camera;
    }

    public partial class ScreenshotResolution
    {
        public bool m_Active = true;
        public Texture2D m_Texture;
        public int m_Width;
        public int m_Height;
    }
}

namespace AlmostEngine.Screenshot.Extra
{
    public partial class ValidationCanvas : MonoBehaviour
    {
        public RawImage m_Texture;
        public RectTransform m_ImageContainer;

        public void Capture()
        {
        }
    }
}
