// Stand-in for the Kino image-effect package (Kino: AnalogGlitch, DigitalGlitch, Datamosh, Motion): camera effect
// components that keep what is set on them; no GPU here.
using UnityEngine;

namespace Kino
{
    public partial class AnalogGlitch : MonoBehaviour
    {
        public float scanLineJitter;
        public float verticalJump;
        public float horizontalShake;
        public float colorDrift;
    }

    public partial class DigitalGlitch : MonoBehaviour
    {
        public float intensity;
        public float shiftColor;
    }

    public partial class Datamosh : MonoBehaviour
    {
        public int blockSize;
        public float fade;
        public float entropy;
        public float noiseContrast;
        public float velocityScale;
        public float diffusion;
        public int GlitchCount { get; private set; }

        public void Glitch()
        {
            GlitchCount++;
        }

        public void Reset()
        {
            GlitchCount = 0;
        }
    }

    public partial class Motion : MonoBehaviour
    {
        public float frameBlending;
    }
}
