// Stand-in for the Live2D Cubism SDK's CubismUpdateController (Live2D.Cubism.Framework): runs the model's
// ICubismUpdatable components in their execution order each late update.
using System.Linq;
using UnityEngine;

namespace Live2D.Cubism.Framework
{
    public partial class CubismUpdateController : MonoBehaviour
    {
        private void LateUpdate()
        {
            foreach (ICubismUpdatable updatable in GetComponents<MonoBehaviour>().OfType<ICubismUpdatable>().OrderBy(u => u.ExecutionOrder))
            {
                if (((Behaviour)updatable).enabled)
                {
                    updatable.OnLateUpdate();
                }
            }
        }
    }
}
