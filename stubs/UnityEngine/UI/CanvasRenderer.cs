// Stand-in for the engine's CanvasRenderer (UnityEngine): keeps the alpha set on it.
namespace UnityEngine
{
    public sealed partial class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;

        public void SetAlpha(float alpha)
        {
            m_Alpha = alpha;
        }
    }
}
