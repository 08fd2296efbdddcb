// Stand-in for the Live2D Cubism SDK's CubismUserDataTag (Live2D.Cubism.Framework.UserData): a drawable's user
// data text from the model's .userdata3.json.
using UnityEngine;

namespace Live2D.Cubism.Framework.UserData
{
    public partial class CubismUserDataTag : MonoBehaviour
    {
        public string Value;
    }
}
