// Stand-in for Vuplex 3D WebView's BaseWebView and StandaloneWebView: no browser. LoadUrl records the address and
// reports it as loaded; a test raises page messages and load events through EmitMessage/RaiseLoadProgress/RaiseLoadFailed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView.Internal
{
    public partial class BaseWebView : IWebView
    {
        public Texture2D Texture { get; private set; } = new Texture2D(1, 1);
        public Vector2Int Size { get; private set; }
        public string Url { get; private set; } = "";
        public List<string> PageLoadScripts { get; } = new List<string>();
        public List<string> PostedMessages { get; } = new List<string>();
        public Vector4 DeadZone { get; private set; }
        readonly Stack<string> back = new Stack<string>();
        readonly Stack<string> forward = new Stack<string>();
        public event EventHandler<TerminatedEventArgs> Terminated;
        public event EventHandler<UrlChangedEventArgs> UrlChanged;
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        public event EventHandler<LoadFailedEventArgs> LoadFailed;
        public event EventHandler<EventArgs<string>> MessageEmitted;

        public void Resize(int width, int height)
        {
            Size = new Vector2Int(width, height);
            Texture = new Texture2D(Math.Max(1, width), Math.Max(1, height));
        }

        public Material CreateMaterial()
        {
            return new Material(Shader.Find("Unlit/Texture")) { mainTexture = Texture };
        }

        public void SetDefaultBackgroundEnabled(bool enabled)
        {
        }

        public void SetRenderingEnabled(bool enabled)
        {
        }

        public void SetDeadZone(float left, float right, float top, float bottom)
        {
            DeadZone = new Vector4(left, right, top, bottom);
        }

        public void LoadUrl(string url)
        {
            if (Url.Length > 0)
            {
                back.Push(Url);
            }
            forward.Clear();
            Navigate(url);
        }

        public void GoBack()
        {
            if (back.Count > 0)
            {
                forward.Push(Url);
                Navigate(back.Pop());
            }
        }

        public void GoForward()
        {
            if (forward.Count > 0)
            {
                back.Push(Url);
                Navigate(forward.Pop());
            }
        }

        public void Reload()
        {
            Navigate(Url);
        }

        void Navigate(string url)
        {
            Url = url;
            RaiseLoadProgress(ProgressChangeType.Started, 0f);
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
            RaiseLoadProgress(ProgressChangeType.Finished, 1f);
        }

        public Task<string> ExecuteJavaScript(string javaScript)
        {
            return Task.FromResult("");
        }

        public void PostMessage(string message)
        {
            PostedMessages.Add(message);
        }

        public void EmitMessage(string message)
        {
            MessageEmitted?.Invoke(this, new EventArgs<string>(message));
        }

        public void RaiseLoadProgress(ProgressChangeType type, float progress)
        {
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(type, progress));
        }

        public void RaiseLoadFailed(string nativeErrorCode)
        {
            RaiseLoadProgress(ProgressChangeType.Failed, 1f);
            LoadFailed?.Invoke(this, new LoadFailedEventArgs(Url, nativeErrorCode));
        }

        public void RaiseTerminated(TerminationType type)
        {
            Terminated?.Invoke(this, new TerminatedEventArgs(type));
        }

        public void Dispose()
        {
        }
    }

    public partial class ViewportMaterialView : MonoBehaviour
    {
    }
}

namespace Vuplex.WebView
{
    public partial class StandaloneWebView : Internal.BaseWebView, IWithDownloads, IWithMutableAudio
    {
        public bool AudioMuted { get; private set; }
        public int ZoomPercent { get; private set; } = 100;
        public bool DownloadsEnabled { get; private set; }
        public event EventHandler<DownloadChangedEventArgs> DownloadProgressChanged;

        public void SetAudioMuted(bool muted)
        {
            AudioMuted = muted;
        }

        public void SetZoomPercent(float zoomPercent)
        {
            ZoomPercent = Mathf.RoundToInt(zoomPercent);
        }

        public void SetDownloadsEnabled(bool enabled)
        {
            DownloadsEnabled = enabled;
        }
    }

    public partial class DefaultPointerInputDetector : MonoBehaviour
    {
        public bool PointerHovering { get; set; }

        public bool IsInteractableAndPointerHovering()
        {
            return PointerHovering && isActiveAndEnabled;
        }
    }
}
