// Stand-in for Lean GUI's LeanWindowCloser (Lean.Gui): remembers the windows opened, most recent
// last; a window that is closed or destroyed is dropped when the next one registers.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Gui
{
    public partial class LeanWindowCloser : MonoBehaviour
    {
        private static readonly List<LeanToggle> WindowOrder = new List<LeanToggle>();

        public static void Register(LeanToggle window)
        {
            WindowOrder.RemoveAll(w => w == null || !w.On || w == window);
            WindowOrder.Add(window);
        }
    }
}
