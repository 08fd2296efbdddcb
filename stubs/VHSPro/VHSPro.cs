// Stand-in for the VHS Pro effect package: the VHS effect component (postVHSPro) and its material fader
// (AlphaFadeMaterialVHSPro); no GPU here.
using UnityEngine;

public partial class postVHSPro : MonoBehaviour
{
    public float fisheyeBend, cutoffX, cutoffY, cutoffFadeX, cutoffFadeY;
    public bool vignetteOn;
    public float vignetteAmount, vignetteSpeed, bleedAmount;
    public bool filmgrainOn, signalNoiseOn, lineNoiseOn, tapeNoiseOn;
    public float filmGrainAmount, noiseQuantizeX, signalNoiseAmount, signalNoisePower;
    public float lineNoiseSpeed, lineNoiseAmount, tapeNoiseSpeed, tapeNoiseAmount, tapeNoiseTH;
    public bool twitchHOn, twitchVOn, jitterHOn, signalTweakOn, feedbackOn;
    public float twitchHFreq, twitchVFreq, jitterHAmount, gammaCorection;
    public float signalAdjustY, signalAdjustI, signalAdjustQ, signalShiftY, signalShiftI, signalShiftQ;
    public float feedbackThresh, feedbackAmount, feedbackFade;
    public Color feedbackColor;
}

public partial class AlphaFadeMaterialVHSPro : MonoBehaviour
{
    public float FadeValue;
}
