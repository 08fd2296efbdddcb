// Stand-in for Lean Transition's Transform and GameObject transition components (Lean.Transition.Method).
using UnityEngine;

namespace Lean.Transition.Method
{
    public partial class LeanTransformEulerAngles : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalEulerAngles : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalPosition : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalPositionX : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalPositionY : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalPositionZ : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalRotation : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalScale : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformLocalScaleXY : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformPosition : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformRotate : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformRotation : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanTransformTranslate : LeanMethodWithStateAndTarget<Transform>
    {
    }

    public partial class LeanGameObjectSetActive : LeanMethodWithStateAndTarget<GameObject>
    {
    }
}
