// Stand-in for Lean Transition's RectTransform transition components (Lean.Transition.Method).
using UnityEngine;

namespace Lean.Transition.Method
{
    public partial class LeanRectTransformAnchoredPosition : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformAnchoredPositionX : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformAnchoredPositionY : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformAnchorMax : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformAnchorMin : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformPivot : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformPivotX : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformPivotY : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformSetAsLastSibling : LeanMethodWithStateAndTarget<RectTransform>
    {
    }

    public partial class LeanRectTransformSizeDelta : LeanMethodWithStateAndTarget<RectTransform>
    {
    }
}
