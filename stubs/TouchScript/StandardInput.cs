// Stand-in for TouchScript's StandardInput (TouchScript.InputSources): the mouse/touch input source
// and its setting for emulating a second mouse pointer.
using UnityEngine;

namespace TouchScript.InputSources
{
    public partial class StandardInput : MonoBehaviour
    {
        public bool EmulateSecondMousePointer;
    }
}
