// Stand-in for the screenshot package (AlmostEngine.Screenshot): its manager component, configuration, cameras and
// resolutions, and the preview canvas of its extras. Export writes the resolutions' textures as PNG files.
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
            foreach (ScreenshotResolution res in m_Config.m_Resolutions)
            {
                res.m_Texture = null;
            }
        }
    }

    public partial class ScreenshotConfig
    {
        public List<ScreenshotCamera> m_Cameras = new List<ScreenshotCamera>();

        public List<ScreenshotResolution> m_Resolutions = new List<ScreenshotResolution>();

        public bool m_RecomputeAlphaLayer;

        public string m_DestinationFolder = "";

        public string m_ShareText;

        public string m_ShareSubject;

        public string m_ShareTitle;

        public string GetPath()
        {
            return m_DestinationFolder;
        }

        public ScreenshotResolution GetFirstActiveResolution()
        {
            return m_Resolutions.Find(r => r.m_Active);
        }

        public List<ScreenshotResolution> GetActiveResolutions()
        {
            return m_Resolutions.FindAll(r => r.m_Active);
        }

        public void ExportToFiles(List<ScreenshotResolution> resolutions)
        {
            Directory.CreateDirectory(GetPath());
            int n = 0;
            foreach (ScreenshotResolution res in resolutions)
            {
                if (res.m_Texture != null)
                {
                    File.WriteAllBytes(Path.Combine(GetPath(), $"screenshot_{res.m_Width}x{res.m_Height}_{n++}.png"), res.m_Texture.EncodeToPNG());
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

        public Camera m_Camera;

        public bool m_Active = true;

        public CustomSettings m_ClearSettings;

        public CameraClearFlags m_ClearFlags;

        public Color m_BackgroundColor;
    }

    public partial class ScreenshotResolution
    {
        public bool m_Active = true;

        public int m_Width;

        public int m_Height;

        public Texture2D m_Texture;
    }
}

namespace AlmostEngine.Screenshot.Extra
{
    public partial class ValidationCanvas : MonoBehaviour
    {
        public RawImage m_Texture;

        public RectTransform m_ImageContainer;

        public int CaptureCount { get; private set; }

        public void Capture()
        {
            CaptureCount++;
        }
    }
}
