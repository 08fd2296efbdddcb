// Stand-in for the Live2D Cubism SDK's CubismDisplayInfoParameterName (Live2D.Cubism.Framework): the parameter's
// readable name from the model's .cdi3.json.
using UnityEngine;

namespace Live2D.Cubism.Framework
{
    public partial class CubismDisplayInfoParameterName : MonoBehaviour
    {
        public string Name;

        public string DisplayName;
    }
}
