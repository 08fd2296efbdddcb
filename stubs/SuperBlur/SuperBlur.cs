// Stand-in for the SuperBlur image-effect package (SuperBlur): blur components the effects put on cameras and UI;
// no GPU here, so they only keep what is set on them.
using UnityEngine;

namespace SuperBlur
{
    public partial class SuperBlurBase : MonoBehaviour
    {
        public float mix;
        public float interpolation;
        public float brightness;
    }

    public partial class SuperBlur : SuperBlurBase
    {
    }

    public partial class SuperBlurCustom : SuperBlurBase
    {
        private readonly System.Collections.Generic.Dictionary<string, float> materialFloats = new System.Collections.Generic.Dictionary<string, float>();

        public void InitBlur()
        {
        }

        public void SetMaterialFloat(string name, float value)
        {
            materialFloats[name] = value;
        }

        public void BlurThisSourceToDestination(Texture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }
    }

    public partial class SuperBlurSecondary : SuperBlurBase
    {
    }
}
