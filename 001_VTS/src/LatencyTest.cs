/*
 * On each left click, replays the clip from its first sample with a random stereo pan, while pitch
 * drifts toward random targets. Both effects are reset to neutral every frame unless their flags
 * are set.
 */
using UnityEngine;
using UnityEngine.Video;

public class LatencyTest : MonoBehaviour
{
    public AudioSource audioSource;

    private System.Random rand = new System.Random();
    private float targetPitch = 1f;
    private float pitchChangeTimer = 0f;
    public bool randomizePitch;
    public bool randomizePan;

    void Update()
    {
        if(UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame)
        {
            float num = (float)rand.Next(1, 100) / 100.0f;
            // Next(1, 100) gives 0.01 to 0.99, which maps to a pan of about -0.78 to 0.78.
            num = ((num - 0.5f) * 2) * 0.8f;
            audioSource.panStereo = num;

            audioSource.timeSamples = 0;
            audioSource.Play();
        }

        // Random Tone Offset
        pitchChangeTimer -= Time.deltaTime;
        if(pitchChangeTimer <= 0f)
        {
            // Targets fall between 0.8 and 1.2, and each is held for 0.5 to 2 seconds.
            targetPitch = 1f + ((float)rand.NextDouble() - 0.5f) * 0.4f; 
            pitchChangeTimer = UnityEngine.Random.Range(0.5f, 2f);      
        }
        audioSource.pitch = Mathf.Lerp(audioSource.pitch, targetPitch, Time.deltaTime * 2); 

        if(!randomizePitch)
            audioSource.pitch = 1;
        if(!randomizePan)
            audioSource.panStereo = 0;
    }
}
