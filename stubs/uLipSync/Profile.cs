// Stand-in for uLipSync's Profile: the calibrated MFCC data per phoneme, kept as JSON.
using System.Collections.Generic;
using UnityEngine;

namespace uLipSync
{
    public partial class Profile : ScriptableObject
    {
        public string jsonPath = string.Empty;
        public int mfccNum = 12;
        public int mfccDataCount = 16;
        public int melFilterBankChannels = 30;
        public List<MfccData> mfccs = new List<MfccData>();

        public void ImportFromJSON(string json)
        {
            JsonUtility.FromJsonOverwrite(json, this);
        }
    }
}
