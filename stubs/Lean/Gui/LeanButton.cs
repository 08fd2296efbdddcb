// Stand-in for Lean GUI's LeanButton (Lean.Gui): a clickable selectable; a click while interactable
// raises OnClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Lean.Gui
{
    public partial class LeanButton : LeanSelectable, IPointerClickHandler
    {
        public UnityEvent OnClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled)
            {
                OnClick.Invoke();
            }
        }
    }
}
