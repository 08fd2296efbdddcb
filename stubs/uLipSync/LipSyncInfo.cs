// Stand-in for uLipSync's LipSyncInfo: the result of one analysis step.
using System.Collections.Generic;

namespace uLipSync
{
    public partial struct LipSyncInfo
    {
        public string phoneme;
        public float volume;
        public float rawVolume;
        public Dictionary<string, float> phonemeRatios;
    }
}
