// Stand-in for the ripple image-effect component (RippleEffect); no GPU here.
using UnityEngine;

public partial class RippleEffect : MonoBehaviour
{
    public float Strength { get; private set; }

    public void SetParams(float strength, float zoom, float dropStrength, float dropReflection, float dropFrequency, float waveStrengthX, float waveFrequencyX, float waveSpeedX, float waveStrengthY, float waveFrequencyY, float waveSpeedY, float rotation, float offset, float heatStrength)
    {
        Strength = strength;
    }
}
