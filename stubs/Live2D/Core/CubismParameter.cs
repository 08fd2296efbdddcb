// Stand-in for the Live2D Cubism SDK's CubismParameter (Live2D.Cubism.Core) with the framework's BlendToValue.
using Live2D.Cubism.Framework;
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public partial class CubismParameter : MonoBehaviour
    {
        public string Id;

        public float MinimumValue;

        public float MaximumValue = 1f;

        public float DefaultValue;

        public int Type;

        [SerializeField]
        private float value;

        public float Value
        {
            get { return value; }
            set { this.value = Mathf.Clamp(value, MinimumValue, MaximumValue); }
        }

        public void BlendToValue(CubismParameterBlendMode mode, float newValue, float weight = 1f)
        {
            switch (mode)
            {
                case CubismParameterBlendMode.Additive:
                    Value = value + newValue * weight;
                    break;
                case CubismParameterBlendMode.Multiply:
                    Value = value * (1f + (newValue - 1f) * weight);
                    break;
                default:
                    Value = value * (1f - weight) + newValue * weight;
                    break;
            }
        }
    }
}
