// Stand-in for OVRLipSyncContext (the Oculus lipsync plugin's per-source analyser): measures the input's
// volume; without the native analyser every frame reads as silence.
using UnityEngine;

public partial class OVRLipSyncContext : MonoBehaviour
{
    private readonly OVRLipSync.Frame frame = new OVRLipSync.Frame();

    public void ProcessAudioSamples(float[] data, int channels)
    {
        float sum = 0f;
        foreach (float sample in data)
        {
            sum += sample * sample;
        }
        OVRLipSync.volume = data.Length > 0 ? Mathf.Sqrt(sum / data.Length) : 0f;
        frame.Visemes[(int)OVRLipSync.Viseme.sil] = 1f;
    }

    public void ResetContext()
    {
        System.Array.Clear(frame.Visemes, 0, frame.Visemes.Length);
        OVRLipSync.volume = 0f;
    }

    public OVRLipSync.Frame GetCurrentPhonemeFrame()
    {
        return frame;
    }
}
