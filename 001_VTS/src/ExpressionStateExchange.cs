/*
 * Request and response payloads for expression state: the request names an expression file and a
 * details flag, false by default; the response reports model state plus one entry per expression
 * with activation and timing fields.
 */
using System;


[Serializable]
public class ExpressionStateRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ExpressionStateRequest";

    public string expressionFile;
    public bool details = false;
}


[Serializable]
public class ExpressionStateResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ExpressionStateResponse";

    public bool modelLoaded;

    // Model details
    public string modelName;
    public string modelID;

    public AvailableExpressionsForModel[] expressions;

    [Serializable]
    public class AvailableExpressionsForModel
    {
        public string name;
        public string file;
        public bool active;
        public bool deactivateWhenKeyIsLetGo;
        public bool autoDeactivateAfterSeconds;
        public float secondsRemaining;
        public float secondsSinceLastActive;

        /// <summary>
        /// Each entry lists the hotkeys that use it by name and ID, and its parameters as name and
        /// value pairs.
        /// </summary>
        public UsedInHotkey[] usedInHotkeys;

        public ExpressionTargetParams[] parameters;
    }

    [Serializable]
    public class UsedInHotkey
    {
        public string name;
        public string id;
    }

    [Serializable]
    public class ExpressionTargetParams
    {
        public string name;
        public float value;
    }
}
