// Stand-in for EnhancedScroller's EnhancedScrollerCellView (EnhancedUI.EnhancedScroller): base of a
// recycled cell; the scroller sets its indexes and asks it to refresh.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public partial class EnhancedScrollerCellView : MonoBehaviour
    {
        public string cellIdentifier;

        [System.NonSerialized]
        public int cellIndex;

        [System.NonSerialized]
        public int dataIndex;

        [System.NonSerialized]
        public bool active;

        public virtual void RefreshCellView()
        {
        }
    }
}
