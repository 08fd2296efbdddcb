// Stand-in for the Live2D Cubism SDK's CubismModel (Live2D.Cubism.Core): the model object holding its parameters,
// parts and drawables as child objects. The .moc3 binary is not read; ToModel builds them from the display-info file.
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public partial class CubismModel : MonoBehaviour
    {
        public CubismParameter[] Parameters { get; set; } = new CubismParameter[0];

        public CubismPart[] Parts { get; set; } = new CubismPart[0];

        public CubismDrawable[] Drawables { get; set; } = new CubismDrawable[0];

        public void SetMocNull()
        {
        }

        public void ForceUpdateNow()
        {
        }
    }
}
