// Stand-in for Lean Transition's UI (CanvasGroup, Graphic, Image) transition components (Lean.Transition.Method).
using UnityEngine;
using UnityEngine.UI;

namespace Lean.Transition.Method
{
    public partial class LeanCanvasGroupAlpha : LeanMethodWithStateAndTarget<CanvasGroup>
    {
    }

    public partial class LeanCanvasGroupBlocksRaycasts : LeanMethodWithStateAndTarget<CanvasGroup>
    {
    }

    public partial class LeanCanvasGroupInteractable : LeanMethodWithStateAndTarget<CanvasGroup>
    {
    }

    public partial class LeanGraphicColor : LeanMethodWithStateAndTarget<Graphic>
    {
    }

    public partial class LeanImageFillAmount : LeanMethodWithStateAndTarget<Image>
    {
    }
}
