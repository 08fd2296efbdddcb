// Stand-in for the Live2D Cubism SDK's CubismRenderController (Live2D.Cubism.Rendering): the model's renderers and
// sorting settings, kept as set.
using Live2D.Cubism.Core;
using UnityEngine;

namespace Live2D.Cubism.Rendering
{
    public partial class CubismRenderController : MonoBehaviour
    {
        public CubismSortingMode SortingMode = CubismSortingMode.BackToFrontZ;

        public int SortingOrder;

        public string SortingLayer = "Default";

        public CubismRenderer[] Renderers { get; private set; } = new CubismRenderer[0];

        public void Init(CubismModel model)
        {
            Renderers = new CubismRenderer[model.Drawables.Length];
            for (int i = 0; i < Renderers.Length; i++)
            {
                Renderers[i] = model.Drawables[i].GetComponent<CubismRenderer>();
            }
        }
    }
}
