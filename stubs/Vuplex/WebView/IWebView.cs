// Stand-in for Vuplex 3D WebView's web view interfaces (IWebView, IWithDownloads, IWithMutableAudio).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        Texture2D Texture { get; }
        Vector2Int Size { get; }
        string Url { get; }
        List<string> PageLoadScripts { get; }
        event EventHandler<TerminatedEventArgs> Terminated;
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        event EventHandler<LoadFailedEventArgs> LoadFailed;
        event EventHandler<EventArgs<string>> MessageEmitted;
        Material CreateMaterial();
        void SetDefaultBackgroundEnabled(bool enabled);
        void SetRenderingEnabled(bool enabled);
        void LoadUrl(string url);
        void GoBack();
        void GoForward();
        void Reload();
        Task<string> ExecuteJavaScript(string javaScript);
        void PostMessage(string message);
        void Dispose();
    }

    public interface IWithDownloads
    {
        event EventHandler<DownloadChangedEventArgs> DownloadProgressChanged;
        void SetDownloadsEnabled(bool enabled);
    }

    public interface IWithMutableAudio
    {
        void SetAudioMuted(bool muted);
    }
}
