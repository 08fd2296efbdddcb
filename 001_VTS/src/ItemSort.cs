using System;
using UnityEngine;

/// <summary>
/// A plugin is requesting an item to be sorted to new layers within the loaded model.
/// No SceneItem is changed if swaptoFront and swapToBack is not on.
/// Also reponse if loaded model actually contains requested layer names (front/back).
/// </summary>
[Serializable]
public class ItemSortRequest : IAPIMessage
{
    /// <summary>
    /// The front and back flags control whether anything is changed. The response also tells
    /// whether the loaded model contains the named layers.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ItemSortRequest";

    public string itemInstanceID = "";
    public bool frontOn = false;
    public bool backOn = false;
    public string setFrontOrder = String.Empty;
    public string setBackOrder = String.Empty;
    public string setSplitPoint = String.Empty;
    public string withinModelOrderFront;
    public string withinModelOrderBack;
    public string splitAt;
}

/// <summary>
/// Server answers what happened to ItemSortRequest.
/// </summary>
[Serializable]
public class ItemSortResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "ItemSortResponse";

    /// <summary>
    /// This echoes the targeted instance ID.
    /// </summary>
    public string itemInstanceID = "";

    public bool modelLoaded = false;
    public string modelID = string.Empty;
    public string modelName = string.Empty;
    /// <summary>
    /// These stay false when no model is loaded, so read them together with modelLoaded.
    /// </summary>
    public bool loadedModelHadRequestedFrontLayer = false;
    public bool loadedModelHadRequestedBackLayer = false;
}
