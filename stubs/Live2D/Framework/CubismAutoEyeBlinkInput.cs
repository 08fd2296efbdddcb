// Stand-in for the Live2D Cubism SDK's CubismAutoEyeBlinkInput (Live2D.Cubism.Framework): blinks at random intervals
// by writing EyeOpening of the blink controller beside it.
using UnityEngine;

namespace Live2D.Cubism.Framework
{
    public partial class CubismAutoEyeBlinkInput : MonoBehaviour
    {
        public float Mean = 2.5f;

        public float MaximumDeviation = 2f;

        public float Timescale = 10f;

        private float nextBlink;

        private float blinkStart = -1f;

        private void Update()
        {
            CubismEyeBlinkController controller = GetComponent<CubismEyeBlinkController>();
            if (controller == null)
            {
                return;
            }

            float now = Time.time;
            if (blinkStart < 0f && now >= nextBlink)
            {
                blinkStart = now;
            }

            if (blinkStart >= 0f)
            {
                float t = (now - blinkStart) * Timescale;
                controller.EyeOpening = Mathf.Clamp01(Mathf.Abs(1f - t));
                if (t >= 2f)
                {
                    blinkStart = -1f;
                    controller.EyeOpening = 1f;
                    nextBlink = now + Mean + Random.Range(-MaximumDeviation, MaximumDeviation);
                }
            }
        }
    }
}
