// Stand-in for the Facemoji (Mocap4Face) Android tracker plugin: it only runs on Android phones, so here it never activates and yields no data.
using System;
using UnityEngine;

public partial class FacemojiAPI
{
    public static FacemojiAPI Instance { get; } = new FacemojiAPI();

    public void Initialize(string apiKey, Action<bool> onActivate, Action<string[]> onBlendShapeNames, Action<float[]> onBlendShapeValues, Action<Quaternion> onHeadRotation, Action<bool> onFaceFoundStateChanged)
    {
    }

    public void Resume()
    {
    }

    public void Pause()
    {
    }

    public void Destroy()
    {
    }

    public float[] GetData()
    {
        return null;
    }
}
