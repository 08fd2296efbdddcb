/*
 * Static hand-off point for microphone samples: MicDataRead stores a volume-scaled copy of each
 * block, and a reader fetches it along with a flag saying whether it is current.
 * SetMicInputPlayback has to turn playback on first, because blocks are ignored until then.
 */
using UnityEngine;

public class MicDataBuffer
{
    private static float[] audioDataFromMicrophone;
    private static bool hasValidData;
    private static bool shouldPlayMicInput;
    private static float micInputPlaybackVolume;

    public static float[] GetAudioData_OnlyCallFromAudioThread()
    {
        return audioDataFromMicrophone;
    }

    public static void MicDataRead(float[] data, int channels)
    {
        //mic audio playback shouldn't impact debug video playback output audio
        if(!shouldPlayMicInput || data == null || data.Length == 0 || channels <= 0)
        {
            return;
        }

        if(audioDataFromMicrophone == null || audioDataFromMicrophone.Length != data.Length)
        {
            audioDataFromMicrophone = new float[data.Length];
        }

        // A volume of 0.99 or above copies the samples as they are; a volume of 0.5, for example,
        // halves each sample.
        if(micInputPlaybackVolume >= 0.99f)
            System.Array.Copy(data, audioDataFromMicrophone, data.Length);
        else
        {
            for(int i = 0; i < data.Length; i++)
            {
                audioDataFromMicrophone[i] = (data[i] * micInputPlaybackVolume);
            }
        }

        hasValidData = true;
    }

    public static void SetHasNoValidData()
    {
        // The stored samples are zeroed only when the state changes from valid to not valid, so
        // repeated calls do no work.
        if(hasValidData)
        {
            hasValidData = false;
            if(audioDataFromMicrophone != null)
                System.Array.Clear(audioDataFromMicrophone, 0, audioDataFromMicrophone.Length);
        }
    }

    public static bool HasValidData()
    {
        return hasValidData;
    }

    public static void SetMicInputPlayback(float micPlaybackVolume, bool shouldPlay)
    {
        micInputPlaybackVolume = micPlaybackVolume;
        shouldPlayMicInput = shouldPlay;
    }
}
