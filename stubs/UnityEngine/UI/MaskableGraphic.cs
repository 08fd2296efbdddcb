// Stand-in for the engine's MaskableGraphic (UnityEngine.UI): a Graphic that masks may clip.
namespace UnityEngine.UI
{
    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
