/*
 * Request and response payloads for listing art meshes: the request has no fields, and the
 * response reports whether a model is loaded plus name and tag arrays with their counts.
 */
using System;

[Serializable]
public class ArtMeshListRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ArtMeshListRequest";
}

[Serializable]
public class ArtMeshListResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ArtMeshListResponse";

    public bool modelLoaded;

    public int numberOfArtMeshNames;
    public int numberOfArtMeshTags;

    public string[] artMeshNames;
    public string[] artMeshTags;
}
