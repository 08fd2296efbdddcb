using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public class OpenFolder : MonoBehaviour
{
    public static void OpenInMacFileBrowser(string path)
    {
        bool openInsideFolder = false;

        // try mac
        string macPath = path.Replace("\\", "/"); // mac finder doesn't like backward slashes

        // The existence check runs before the quotes are added, so it still sees the raw path.
        if (Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsideFolder = true;
        }

        // The path is wrapped in quotes so spaces survive argument parsing; a path that is already
        // quoted is left as it is.
        if (!macPath.StartsWith("\""))
        {
            macPath = "\"" + macPath;
        }

        if (!macPath.EndsWith("\""))
        {
            macPath = macPath + "\"";
        }

        // Without -R, open shows the folder's contents; with -R it reveals the file selected in
        // its parent folder.
        string arguments = (openInsideFolder ? "" : "-R ") + macPath;

        try
        {
            // Only Win32Exception is caught; any other exception from Process.Start propagates to
            // the caller.
            Process.Start("open", arguments);
        }
        catch(System.ComponentModel.Win32Exception e)
        {
            // tried to open mac finder in windows
            // just silently skip this error
            e.HelpLink = "";
        }
    }

    public static void OpenInWinFileBrowser(string path)
    {
        bool openInsideFolder = false;

        // try windows
        string winPath = path.Replace("/", "\\"); // windows explorer doesn't like forward slashes

        if (Directory.Exists(winPath))
        {
            openInsideFolder = true;
        }

        try
        {
            // /root opens the folder itself, while /select opens the parent folder with the file
            // highlighted.
            Process.Start("explorer.exe", (openInsideFolder ? "/root," : "/select,") + winPath);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            // tried to open win explorer in mac
            // just silently skip this error
            e.HelpLink = "";
        }
    }

    /// <summary>
    /// Blank paths return before any prompt is shown. A blank askText falls back to the localized
    /// default prompt.
    /// </summary>
    public static void AskFirstThenOpen(string path, string askText = null, string helpText = null, string helpURL = null)
    {
        if(path == null || StringHelper.IsNullOrEmptyOrWhitespace(path))
        {
            return;
        }
        if(askText == null || StringHelper.IsNullOrEmptyOrWhitespace(askText))
        {
            askText = L.GetString("ask_open_folder_browser_e");
        }
        // The folder opens only on a Yes answer; any other answer does nothing.
        SingletonMonoBehaviour<YesNo>.Instance().Ask((YesNoResult result) => 
        {
            if (result == YesNoResult.Yes)
            {
                OpenInFileBrowser(path);
            }
        }, askText, null, null, helpText, helpURL);
    }

    /// <summary>
    /// detect platform .. open path in macOS finder or windows explorer
    /// </summary>
    /// <param name="path"></param>
    public static void OpenInFileBrowser(string path)
    {
        if (path == null)
        {
            return;
        }

        // On a platform that is neither Mac nor Windows this does nothing.
        if (PlatformHelper.IsMac)
        {
            OpenInMacFileBrowser(path);
        }
        else if (PlatformHelper.IsWindows)
        {
            OpenInWinFileBrowser(path);
        }
    }

    /// <summary>
    /// public function to open the persistent data folder.
    /// </summary>
    public void OpenBaseDataFolderInFileBrowser()
    {
        OpenInFileBrowser(IOHelper.GetStorageBasePath());
    }

    /// <summary>
    /// specifically targeting an important folder for the Virtual Webcam install, which should be adjacent to the main persistent data folder.
    /// </summary>
    public static void OpenVirtualWebcamFolderInFileBrowser()
    {
        if (PlatformHelper.IsWindows)
        {
            //virtual webcam path is not in the persistent data folder,
            //but in the installation folder, which is the folder _above_ it.
            string virtualWebcamPath = Path.Combine(new DirectoryInfo(IOHelper.GetStorageBasePath()).Parent.FullName, "Install_Webcam");
            OpenInFileBrowser(virtualWebcamPath);
        }
        else
        {
            UnityEngine.Debug.LogError("Requested Virtual Webcam path on non-Windows operating system.");
        }
    }
}
