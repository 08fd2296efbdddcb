// Stand-in for the engine's Canvas and RenderMode (UnityEngine): keeps its settings; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public float scaleFactor { get; set; } = 1f;

        public Camera worldCamera { get; set; }
    }
}
