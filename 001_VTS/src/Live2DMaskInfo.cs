/*
 * Holds an art mesh ID and drawable, mask IDs and drawables, and an inversion flag; an editor
 * button removes other copies of this component below it.
 */
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;

public class Live2DMaskInfo : MonoBehaviour
{
    public String ArtMeshID = string.Empty;
    public List<String> MaskIDs = new List<String>();
    public List<CubismDrawable> Masks = new ();
    public CubismDrawable ArtMesh;
    public bool IsInverted;

    [EditorCools.Button]
    public void CleanInChildren()
    {
        // Includes inactive objects and this object's own component, which is skipped.
        var masks = GetComponentsInChildren<Live2DMaskInfo>(true);
        var count = 0;
        foreach (var mask in masks)
        {
            if (mask == this) continue;
            DestroyImmediate(mask);
            count++;
        }
        Debug.Log($"[{nameof(Live2DMaskInfo)}] Destroyed {count} components in children.");
    }
}
