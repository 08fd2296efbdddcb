// Stand-in for the Live2D Cubism SDK's CubismParameterBlendMode (Live2D.Cubism.Framework).
namespace Live2D.Cubism.Framework
{
    public enum CubismParameterBlendMode
    {
        Override,
        Additive,
        Multiply
    }
}
