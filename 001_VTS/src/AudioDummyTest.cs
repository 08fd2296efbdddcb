/*
 * Keeps a copy of the latest block of samples passing through this object's audio filter,
 * reallocating only when the block size changes.
 */
using UnityEngine;

public class AudioDummyTest : MonoBehaviour
{
    private float[] audioData;

    public float[] GetAudioData_OnlyCallFromAudioThread()
    {
        return audioData;
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        if(audioData == null || audioData.Length != data.Length)
        {
            audioData = new float[data.Length];
        }
        System.Array.Copy(data, audioData, data.Length);
    }
}
