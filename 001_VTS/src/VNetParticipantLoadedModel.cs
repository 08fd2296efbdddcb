/*
 * Mutable record of one participant's model: the Steam ID, load state and identity, the Live2D
 * model, scene item and transforms, the shared file result, a seconds counter, the sort layer and
 * controllers.
 */
using Live2D.Cubism.Core;
using UnityEngine;

public class VNetParticipantLoadedModel
{
    public ulong SteamID;
    public bool IsLoaded;
    public string ModelID;
    public string ModelName;

    public CubismModel Live2DModel;
    public SceneItem Live2DItem;
    public Transform Live2DModelTransform;
    public Transform BaseTransform;

    public VNetAssetShareResult ModelFileData;

    public float SecondsLoaded;

    public int SortLayerID;

    public ModelDataTimeInterpolate ModelState;
    public VNetModelController ModelController;
    public VTubeStudioModel VTubeStudioModel;
}
