// Stand-in for the Live2D Cubism SDK's CubismMoveOnReimportCopyComponentsOnly attribute (Live2D.Cubism.Framework).
using System;

namespace Live2D.Cubism.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CubismMoveOnReimportCopyComponentsOnlyAttribute : Attribute
    {
    }
}
