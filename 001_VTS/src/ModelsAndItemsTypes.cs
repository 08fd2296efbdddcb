/*
 * Declares enums for model load and unload requests, copying parts of a model setup, item pinning
 * and in-model layering, plus a struct for an item's position, rotation and scale.
 */
using UnityEngine;

public enum ModelLoadPositionType
{
    LoadInCenterDefault,
    LoadAtPositionOfCurrentlyLoadedModel,
    LoadAtPreviousPositionForThisModel
}

public enum ModelLoadRequestResult
{
    LoadingStarted,
    LoadingFailedBecauseConfigWindowsOpen,
    LoadingFailedBecauseModelNotFound
}

public enum ModelSetupCopyPart
{
    M_0_BasicSettings,
    M_1_PhysicsAndWind,
    M_2_ModelParameters,
    M_3_Hotkeys,
    M_4_ExpressionFiles,
    M_5_AnimationFiles,
    M_6_IconFile,
    M_7_ArtMeshData,
    M_8_RenameParams
}

public enum ModelUnloadRequestResult
{
    UnloadingStarted,
    UnloadingFailedBecauseConfigWindowsOpen,
    UnloadingFailedBecauseNoModelLoaded
}

public enum SceneItemPinType
{
    Unpinned,
    Pinned,
    Both
}

public struct SceneItemPosition
{
    public Vector3 ItemPosition;
    public float ItemRotation;
    public float ItemScale;
}

public enum SpecialWithinModelLayerType
{
    None,
    AlwaysFullyInFrontOfMainModel,
    AlwaysFullyBehindMainModel
}

/// <summary>
/// Numbers don't line up with SpecialWithinModelLayerType, which has None at 0: FullyInFront is 0
/// here while AlwaysFullyInFrontOfMainModel is 1, so the two enums can't be cast into each other
/// directly.
/// </summary>
public enum SpecialWithinModelLayerType_API
{
    FullyInFront,
    FullyInBack
}

public enum VTubeStudioModelType
{
    MainModel,
    ItemModel
}
