// Stand-in for TouchScript's TouchManager (TouchScript): the scene object holding the input sources.
using UnityEngine;

namespace TouchScript
{
    public partial class TouchManager : MonoBehaviour
    {
    }
}
