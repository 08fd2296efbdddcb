// Stand-in for uLipSync's uLipSync component (MFCC-based lipsync package): measures the input's volume; the
// MFCC phoneme analysis isn't done here, so no phoneme is detected.
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace uLipSync
{
    public partial class uLipSync : MonoBehaviour
    {
        public Profile profile;
        public LipSyncInfo result = new LipSyncInfo();
        public NativeArray<float> mfcc;

        private void Awake()
        {
            if (profile == null)
            {
                profile = ScriptableObject.CreateInstance<Profile>();
            }
        }

        // As the package does, the MFCC buffer the callers read is allocated while the component is enabled.
        private void OnEnable()
        {
            mfcc = new NativeArray<float>(profile != null ? profile.mfccNum : 12, Allocator.Persistent);
        }

        public void OnDataReceived(float[] input, int channels)
        {
            float sum = 0f;
            foreach (float sample in input)
            {
                sum += sample * sample;
            }
            result.rawVolume = input.Length > 0 ? Mathf.Sqrt(sum / input.Length) : 0f;
            result.volume = result.rawVolume;
            result.phonemeRatios = result.phonemeRatios ?? new Dictionary<string, float>();
            if (profile != null)
            {
                foreach (MfccData data in profile.mfccs)
                {
                    result.phonemeRatios[data.name] = 0f;
                }
            }
        }

        public void RequestCalibration(int index)
        {
        }
    }
}
