// Stand-in for the Beautify image-effect package (BeautifyEffect.Beautify): a camera effect component that keeps
// what is set on it; no GPU here.
using UnityEngine;

namespace BeautifyEffect
{
    public partial class Beautify : MonoBehaviour
    {
    }
}
