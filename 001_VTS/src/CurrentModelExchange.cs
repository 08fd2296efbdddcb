/*
 * Request and response payloads for the current model: the request has no fields, while the
 * response reports whether a model is loaded, its names and ID, load timing, Live2D parameter, art
 * mesh and texture counts, physics file presence and a nested position with x, y, rotation and
 * size.
 */
using System;


[Serializable]
public class CurrentModelRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "CurrentModelRequest";
}

[Serializable]
public class CurrentModelResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "CurrentModelResponse";

    public bool modelLoaded;

    // Model details
    public string modelName;
    public string modelID;

    public string vtsModelName;
    public string vtsModelIconName;

    public string live2DModelName;

    public int modelLoadTime;
    public long timeSinceModelLoaded;

    public int numberOfLive2DParameters;
    public int numberOfLive2DArtmeshes;

    public bool hasPhysicsFile;

    public int numberOfTextures;
    public int textureResolution;

    public ModelPosition modelPosition;

    [Serializable]
    public class ModelPosition
    {
        public float positionX;
        public float positionY;
        public float rotation;
        public float size;
    }
}
