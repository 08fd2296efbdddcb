/*
 * Request and response payloads for tinting art meshes: the request pairs a color, whose RGBA
 * channels default to -1 and whose scene lighting mix defaults to 1, with a matcher built from
 * indices, exact or partial names and exact or partial tags; the response returns how many art
 * meshes matched.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorTintRequest : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ColorTintRequest";

    public ColorTint colorTint;
    public ArtMeshMatcher artMeshMatcher;

    [Serializable]
    public class ColorTint
    {
        public bool jeb_ = false;

        public int colorR = -1;
        public int colorG = -1;
        public int colorB = -1;
        public int colorA = -1;

        public float mixWithSceneLightingColor = 1.0f;
    }


    [Serializable]
    public class ArtMeshMatcher
    {
        public bool tintAll = false;
        public int[] artMeshNumber;
        public string[] nameExact;
        public string[] nameContains;

        public string[] tagExact;
        public string[] tagContains;
    }
}

[Serializable]
public class ColorTintResponse : IAPIMessage
{
    [NonSerialized]
    new public const string NAME = "ColorTintResponse";

    public int matchedArtMeshes;
}
