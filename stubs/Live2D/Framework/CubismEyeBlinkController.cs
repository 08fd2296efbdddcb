// Stand-in for the Live2D Cubism SDK's CubismEyeBlinkController (Live2D.Cubism.Framework): holds the eye opening
// value that the blink input writes.
using UnityEngine;

namespace Live2D.Cubism.Framework
{
    public partial class CubismEyeBlinkController : MonoBehaviour
    {
        public float EyeOpening = 1f;
    }
}
