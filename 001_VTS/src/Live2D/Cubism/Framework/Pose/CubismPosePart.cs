using System;
using Live2D.Cubism.Core;
using UnityEngine;

namespace Live2D.Cubism.Framework.Pose
{
    /// <summary>
    /// A component holds data of parts that belong to a Pose group.
    /// </summary>
    public sealed class CubismPosePart
        : MonoBehaviour
    {
        /// <summary>
        /// Index of group to which the part belongs.
        /// </summary>
        [SerializeField] public Int32      GroupIndex;
        /// <summary>
        /// Part index.
        /// </summary>
        [SerializeField] public Int32      PartIndex;
        /// <summary>
        /// Linked part names.
        /// </summary>
        [SerializeField] public String[]   Link;
    }
}
