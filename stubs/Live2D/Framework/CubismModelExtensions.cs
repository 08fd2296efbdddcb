// Stand-in for the Live2D Cubism SDK's model lookup extension (Live2D.Cubism.Framework): FindCubismModel.
using Live2D.Cubism.Core;
using UnityEngine;

namespace Live2D.Cubism.Framework
{
    public static partial class CubismModelExtensions
    {
        public static CubismModel FindCubismModel(this Component self, bool includeParents = false)
        {
            if (self == null)
            {
                return null;
            }

            CubismModel model = self.GetComponent<CubismModel>();
            if (model == null && includeParents)
            {
                model = self.GetComponentInParent<CubismModel>();
            }

            return model;
        }
    }
}
