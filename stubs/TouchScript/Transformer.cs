// Stand-in for TouchScript's Transformer (TouchScript.Behaviors): applies the transform gestures of
// its object; no touches reach it here, so it is never transforming.
using UnityEngine;

namespace TouchScript.Behaviors
{
    public partial class Transformer : MonoBehaviour
    {
        public bool EnableSmoothing;

        public bool AllowChangingFromOutside;

        public bool IsTransforming()
        {
            return false;
        }
    }
}
