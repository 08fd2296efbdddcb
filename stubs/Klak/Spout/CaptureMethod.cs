// Stand-in for Klak.Spout's CaptureMethod (outside package).
namespace Klak.Spout
{
    public enum CaptureMethod
    {
        GameView,
        Camera,
        Texture
    }
}
