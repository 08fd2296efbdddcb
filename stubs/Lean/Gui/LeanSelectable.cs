// Stand-in for Lean GUI's LeanSelectable (Lean.Gui): the Selectable base of the Lean buttons.
using UnityEngine.UI;

namespace Lean.Gui
{
    public partial class LeanSelectable : Selectable
    {
    }
}
