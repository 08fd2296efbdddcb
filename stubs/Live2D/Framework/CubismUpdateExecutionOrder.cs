// Stand-in for the Live2D Cubism SDK's CubismUpdateExecutionOrder (Live2D.Cubism.Framework).
namespace Live2D.Cubism.Framework
{
    public static class CubismUpdateExecutionOrder
    {
        public const int CubismPhysicsController = 300;
    }
}
