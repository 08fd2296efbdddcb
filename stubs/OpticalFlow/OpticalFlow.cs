// Stand-in for the optical-flow package's calculator component (OpticalFlow.OpticalFlow); no GPU here.
using UnityEngine;

namespace OpticalFlow
{
    public partial class OpticalFlow : MonoBehaviour
    {
    }
}
