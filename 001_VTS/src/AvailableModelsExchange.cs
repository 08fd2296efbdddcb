/*
 * Request and response payloads for listing available models; the response holds a count and an
 * array of nested entries, each with a loaded flag, model name and ID, and VTS model and icon
 * names.
 */
using System;
using UnityEngine;

[Serializable]
public class AvailableModelsRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "AvailableModelsRequest";
}

[Serializable]
public class AvailableModelsResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "AvailableModelsResponse";

    public int numberOfModels;
    public AvailableModel[] availableModels;

    [Serializable]
    public class AvailableModel
    {
        public bool modelLoaded;

        // Model details
        public string modelName;
        public string modelID;

        public string vtsModelName;
        public string vtsModelIconName;
    }
}
