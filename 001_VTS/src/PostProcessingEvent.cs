/*
 * Post-processing event payload; the two change flags are marked non-serialized, unlike the
 * current state.
 */
using UnityEngine;

[System.Serializable]
public class PostProcessingEvent : IAPIMessage
{
    [System.NonSerialized]
    public bool onStateChanged;
    [System.NonSerialized]
    public bool presetChanged;

    public bool currentOnState;
    public string currentPreset;
}
