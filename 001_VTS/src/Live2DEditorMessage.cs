using System;

namespace VTS.Core
{
    /// <summary>
    /// Envelope of every message between the program and the Live2D Cubism Editor: requests and their responses share
    /// a RequestId; events and errors name the method they belong to.
    /// </summary>
    [Serializable]
    public class Live2DEditorMessage
    {
        public const string TYPE_REQUEST = "Request";
        public const string TYPE_RESPONSE = "Response";
        public const string TYPE_EVENT = "Event";
        public const string TYPE_ERROR = "Error";

        public string Version = "1.0.0";
        public long Timestamp;
        public string RequestId;
        public string Type = TYPE_REQUEST;
        public string Method;

        [Serializable]
        public class NoData
        {
        }

        [Serializable]
        public class EnableData
        {
            public bool Enabled;
        }

        [Serializable]
        public class AcceptedData
        {
            public bool Accepted;
        }

        [Serializable]
        public class PathData
        {
            public string Path;
        }

        [Serializable]
        public class EditModeData
        {
            public string EditMode;
        }

        [Serializable]
        public class ModelUIDData
        {
            public string ModelUID;
        }
    }
}
