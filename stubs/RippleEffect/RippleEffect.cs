// Stand-in for the ripple image-effect component (RippleEffect); no GPU here.
using UnityEngine;

public partial class RippleEffect : MonoBehaviour
{
}
