/*
 * Gives the SimpleTooltip on the same object a dynamic text source that returns random text, to
 * exercise tooltips whose content changes while they are shown.
 */
using UnityEngine;

namespace VTS
{
    public class SimpleTooltipUpdateTest : MonoBehaviour
    {
        [Range(1,120)]
        public int UpdateEveryXFrames = 10;
        public bool DifferentLength = false;

        private string cachedText;

        private void Start()
        {
            if (GetComponent<SimpleTooltip>() != null)
            {
                GetComponent<SimpleTooltip>().SetTooltipDataSource(testUpdateTooltip);
            }
        }

        private string testUpdateTooltip()
        {
            if (cachedText != null)
            {
                // After the first call, the text is regenerated only on frames whose count is a
                // multiple of UpdateEveryXFrames, e.g. every tenth frame for 10; at 1, it is
                // regenerated on every call.
                if (UpdateEveryXFrames > 1 && Time.frameCount % UpdateEveryXFrames != 0)
                {
                    return cachedText;
                }
            }

            if (DifferentLength)
            {
                string newTooltip = "";

                // Builds RandomIntInclusive(8, 12) random words, each of RandomIntInclusive(2, 9)
                // characters, so the width of the tooltip keeps changing.
                int randomWords = RandomHelper.RandomIntInclusive(8, 12);

                for (int i = 0; i < randomWords; i++)
                {
                    newTooltip += StringHelper.GetRandomString(RandomHelper.RandomIntInclusive(2, 9)) + " ";
                }

                cachedText = newTooltip;
            }
            else
            {
                // Otherwise only the emphasised number changes, which keeps the text close to one
                // length.
                int data = RandomHelper.RandomIntInclusive(8, 99999999);

                cachedText = ("Some number: " + StringHelper.EmphasisNonBold("" + data));
            }

            return cachedText;
        }
    }
}
