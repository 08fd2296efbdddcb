// Stand-in for the Beautify image-effect package (BeautifyEffect.Beautify): a camera effect component that keeps
// what is set on it; no GPU here.
using UnityEngine;

namespace BeautifyEffect
{
    public partial class Beautify : MonoBehaviour
    {
        public bool bloom;
        public bool bloomUltra;
        public int bloomUltraResolution;
        public float bloomThreshold;
        public float bloomIntensity;
        public Color bloomTint;
        public bool anamorphicFlares;
        public bool anamorphicFlaresUltra;
        public int anamorphicFlaresUltraResolution;
        public float anamorphicFlaresThreshold;
        public float anamorphicFlaresIntensity;
        public float anamorphicFlaresAntiflickerMaxOutput;
        public Color anamorphicFlaresTint;
        public bool anamorphicFlaresVertical;
        public int pixelateAmount;
    }
}
