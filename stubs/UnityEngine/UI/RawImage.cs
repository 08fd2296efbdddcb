// Stand-in for the engine's RawImage (UnityEngine.UI): keeps its texture; nothing is drawn.
namespace UnityEngine.UI
{
    public partial class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture != value)
                {
                    m_Texture = value;
                    SetVerticesDirty();
                    SetMaterialDirty();
                }
            }
        }

        public override Texture mainTexture
        {
            get { return m_Texture != null ? m_Texture : base.mainTexture; }
        }

        public override void SetNativeSize()
        {
            if (m_Texture != null && rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
            }
        }
    }
}
