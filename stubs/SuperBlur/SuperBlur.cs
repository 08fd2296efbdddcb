// Stand-in for the SuperBlur image-effect package (SuperBlur): blur components the effects put on cameras and UI;
// no GPU here, so they only keep what is set on them.
using UnityEngine;

namespace SuperBlur
{
    public partial class SuperBlurBase : MonoBehaviour
    {
    }

    public partial class SuperBlur : SuperBlurBase
    {
    }

    public partial class SuperBlurCustom : SuperBlurBase
    {
    }

    public partial class SuperBlurSecondary : SuperBlurBase
    {
    }
}
