// Stand-in for the Live2D Cubism SDK's CubismSortingMode (Live2D.Cubism.Rendering).
namespace Live2D.Cubism.Rendering
{
    public enum CubismSortingMode
    {
        BackToFrontZ,
        FrontToBackZ,
        BackToFrontOrder,
        FrontToBackOrder
    }
}
