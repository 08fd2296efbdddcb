/*
 * Registers itself as the singleton on Awake and, on desktop only, checks each frame whether the
 * left mouse button was pressed.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Live2D.Cubism.Rendering;
using UnityEngine;

public class VTubeStudioModelClickRaycaster : SingletonMonoBehaviour<VTubeStudioModelClickRaycaster>
{
    private void Awake()
    {
        InitializeSingleton(this);
    }

    private void Update()
    {
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {

        }
    }

    /// <summary>
    /// Raycasts all art meshes of the given model and turns a null or empty result into a new empty
    /// list, so the caller always gets a list.
    /// </summary>
    private List<Live2D.Cubism.Framework.Raycasting.CubismRaycastHit> raycastModel(VTubeStudioModel vtsModel)
    {
        List<Live2D.Cubism.Framework.Raycasting.CubismRaycastHit> hitResults = null;

        hitResults = vtsModel.Raycast(Live2DRaycastType.AllArtMeshes);

        if (hitResults == null || hitResults.Count <= 0)
        {
            hitResults = new List<Live2D.Cubism.Framework.Raycasting.CubismRaycastHit>();
        }

        return hitResults;
    }
}
