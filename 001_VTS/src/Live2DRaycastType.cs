/// <summary>
/// Two raycast modes: all art meshes (0), or only non-mask art meshes (1).
/// </summary>
public enum Live2DRaycastType
{
    AllArtMeshes,
    OnlyNonMaskArtMeshes
}
