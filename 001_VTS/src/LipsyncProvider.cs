/*
 * Base component for a lip-sync backend: each subclass reports its type, toggles itself, reacts to
 * mic changes and takes audio samples, while MicActive and SpecialParams are static and shared.
 */
using UnityEngine;

public abstract class LipsyncProvider : MonoBehaviour
{
    public bool ThisLipsyncProviderActive;

    public static bool MicActive = false;

    public static SpecialParameters SpecialParams;

    public abstract LipsyncType GetLipsyncSystemType();
    public abstract void SetActive(bool newActiveState);
    public abstract void MicTurnedOnOff(bool on, string micName = null);
    public abstract void ProcessAudioSamples(float[] data, int channels);
}
