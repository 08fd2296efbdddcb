// Stand-in for Vuplex 3D WebView's event arguments and enums.
using System;

namespace Vuplex.WebView
{
    public enum ProgressChangeType
    {
        Started,
        Finished,
        Failed,
        Updated
    }

    public enum TerminationType
    {
        Unknown,
        Crashed,
        Killed
    }

    public enum DragMode
    {
        DragToScroll,
        DragWithinPage,
        Disabled
    }

    public class EventArgs<T> : EventArgs
    {
        public readonly T Value;

        public EventArgs(T value)
        {
            Value = value;
        }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public readonly ProgressChangeType Type;
        public readonly float Progress;

        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }
    }

    public class UrlChangedEventArgs : EventArgs
    {
        public readonly string Url;

        public UrlChangedEventArgs(string url)
        {
            Url = url;
        }
    }

    public class LoadFailedEventArgs : EventArgs
    {
        public readonly string Url;
        public readonly string NativeErrorCode;

        public LoadFailedEventArgs(string url, string nativeErrorCode)
        {
            Url = url;
            NativeErrorCode = nativeErrorCode;
        }
    }

    public class TerminatedEventArgs : EventArgs
    {
        public readonly TerminationType Type;

        public TerminatedEventArgs(TerminationType type)
        {
            Type = type;
        }
    }

    public class DownloadChangedEventArgs : EventArgs
    {
        public readonly ProgressChangeType Type;
        public readonly string Url;
        public readonly float Progress;
        public readonly string Id;
        public readonly string FilePath;
        public readonly string ContentType;
    }
}
