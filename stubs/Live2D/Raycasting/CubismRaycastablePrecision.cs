// Stand-in for the Live2D Cubism SDK's CubismRaycastablePrecision (Live2D.Cubism.Framework.Raycasting).
namespace Live2D.Cubism.Framework.Raycasting
{
    public enum CubismRaycastablePrecision
    {
        BoundingBox,
        Triangles
    }
}
