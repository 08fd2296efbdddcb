// Stand-in for the screen recorder kit (VoxelBusters.ScreenRecorderKit, phone-only): the recorder interface, its
// builder and settings. No screen recorder is present here: the built recorder cannot record and every request
// answers with an error.
using System;
using VoxelBusters.CoreLibrary;

namespace VoxelBusters.CoreLibrary
{
    public partial class Error
    {
        public string Description { get; }

        public Error(string description)
        {
            Description = description;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}

namespace VoxelBusters.ScreenRecorderKit
{
    public partial interface IScreenRecorder
    {
        bool CanRecord();
        bool IsRecording();
        void StartRecording(Action<bool, Error> callback);
        void StopRecording(Action<bool, Error> callback);
        void OpenRecording(Action<bool, Error> callback);
        void DiscardRecording(Action<bool, Error> callback);
        void SaveRecording(string fileName, Action<ScreenRecorderSaveRecordingResult, Error> callback);
        void ShareRecording(string text, string subject, Action<bool, Error> callback);
        void SetOnRecordingAvailable(Action<ScreenRecordingAvailabilityResult> callback);
    }

    public partial class ScreenRecordingAvailabilityResult
    {
        public object Data { get; set; }
    }

    public partial class ScreenRecorderSaveRecordingResult
    {
        public string Path { get; set; }
    }

    public partial class VideoRecorderRuntimeSettings
    {
        public bool EnableMicrophone { get; }

        public VideoRecorderRuntimeSettings(bool enableMicrophone)
        {
            EnableMicrophone = enableMicrophone;
        }
    }

    public partial class ScreenRecorderBuilder
    {
        private ScreenRecorderBuilder()
        {
        }

        public static ScreenRecorderBuilder CreateVideoRecorder(VideoRecorderRuntimeSettings settings)
        {
            return new ScreenRecorderBuilder();
        }

        public IScreenRecorder Build()
        {
            return new AbsentScreenRecorder();
        }
    }

    internal class AbsentScreenRecorder : IScreenRecorder
    {
        private static readonly Error Absent = new Error("No screen recorder on this device.");

        public bool CanRecord() => false;
        public bool IsRecording() => false;
        public void StartRecording(Action<bool, Error> callback) => callback?.Invoke(false, Absent);
        public void StopRecording(Action<bool, Error> callback) => callback?.Invoke(false, Absent);
        public void OpenRecording(Action<bool, Error> callback) => callback?.Invoke(false, Absent);
        public void DiscardRecording(Action<bool, Error> callback) => callback?.Invoke(false, Absent);
        public void SaveRecording(string fileName, Action<ScreenRecorderSaveRecordingResult, Error> callback) => callback?.Invoke(null, Absent);
        public void ShareRecording(string text, string subject, Action<bool, Error> callback) => callback?.Invoke(false, Absent);
        public void SetOnRecordingAvailable(Action<ScreenRecordingAvailabilityResult> callback)
        {
        }
    }
}
