// Stand-in for Unity UI Extensions' UILineRenderer (UnityEngine.UI.Extensions): a graphic that keeps
// the points of its line; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public partial class UILineRenderer : MaskableGraphic
    {
        [SerializeField]
        private Vector2[] m_points = new Vector2[0];

        public Vector2[] Points
        {
            get { return m_points; }
            set
            {
                m_points = value;
                SetVerticesDirty();
            }
        }
    }
}
