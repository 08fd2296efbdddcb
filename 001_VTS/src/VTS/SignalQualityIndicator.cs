/*
 * Maps a ping in milliseconds to one of five signal textures. SetStrengthFromPing clamps the ping
 * and picks a strength from 0 to 4 using fixed thresholds. setSignalStrangth then swaps the
 * texture and toggles the off overlay, but only when the strength changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VTS
{
    public class SignalQualityIndicator : MonoBehaviour
    {
    
        /// <summary>
        /// The thresholds are inclusive upper bounds: a ping of 200 gives 4, 201 gives 3 and 350
        /// gives 2.
        /// </summary>
        private int BELOW_THIS_PING_GOOD = 200;
        private int BELOW_THIS_PING_OKAY = 300;
        private int BELOW_THIS_PING_ACCEPTABLE = 400;
        private int PING_BAD = 500;

        [SerializeField]
        [Range(0, 4)]
        private int signalStrength;

        public RawImage SignalOffImage;
        public RawImage BaseSignalImage;

        public Texture2D Signal_0;
        public Texture2D Signal_1;
        public Texture2D Signal_2;
        public Texture2D Signal_3;
        public Texture2D Signal_4;

        public void SetStrengthFromPing(int currentPing)
        {
            currentPing = MathExtensions.ClampBetween(currentPing, -1, 9999);

            // Any negative ping lands here and shows the off state.
            if (currentPing < 0)
            {
                setSignalStrangth(0);
            }
            else if (currentPing <= BELOW_THIS_PING_GOOD)
            {
                setSignalStrangth(4);
            }
            else if (currentPing <= BELOW_THIS_PING_OKAY)
            {
                setSignalStrangth(3);
            }
            else if (currentPing <= BELOW_THIS_PING_ACCEPTABLE)
            {
                setSignalStrangth(2);
            }
            else if (currentPing <= PING_BAD)
            {
                setSignalStrangth(1);
            }
            else if (currentPing > PING_BAD)
            {
                setSignalStrangth(1);
            }
        }

        private void setSignalStrangth(int strength)
        {
            // Skipping equal strengths keeps textures untouched; if the serialized signalStrength
            // already equals the first requested strength, the images are never set by that call.
            if(strength == signalStrength)
            {
                return;
            }
            
            signalStrength = strength;

            // Only strength 0 shows the off overlay; every other strength hides it before picking
            // a texture.
            if (signalStrength <= 0)
            {
                BaseSignalImage.texture = Signal_0;
                SignalOffImage.gameObject.SetActive(true);
                return;
            }

            SignalOffImage.gameObject.SetActive(false);

            if (signalStrength == 1)
            {
                BaseSignalImage.texture = Signal_1;
            }
            else if (signalStrength == 2)
            {
                BaseSignalImage.texture = Signal_2;
            }
            else if (signalStrength == 3)
            {
                BaseSignalImage.texture = Signal_3;
            }
            else if (signalStrength == 4)
            {
                BaseSignalImage.texture = Signal_4;
            }
            else
            {
                // Values above 4 fall back to the strongest texture.
                BaseSignalImage.texture = Signal_4;
            }
        }
    }
}
