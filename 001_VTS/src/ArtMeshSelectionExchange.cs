/*
 * Request and response payloads for art mesh selection: the request carries a requested count
 * defaulting to -1, text and help overrides and the active meshes; the response returns success
 * with active and inactive mesh lists.
 */
using System;
using UnityEngine;

[Serializable]
public class ArtMeshSelectionRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ArtMeshSelectionRequest";

    public int requestedArtMeshCount = -1;
    public string textOverride;
    public string helpOverride;

    public string[] activeArtMeshes;
}

[Serializable]
public class ArtMeshSelectionResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ArtMeshSelectionResponse";

    public bool success;
    public string[] activeArtMeshes;

    public string[] inactiveArtMeshes;
}
