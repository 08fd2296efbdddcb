// Stand-in for the engine's LayoutElement (UnityEngine.UI): keeps its sizes; no layout runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private float m_MinHeight = -1f;

        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }
    }
}
