/*
 * Stretches a transform's x scale to match the screen aspect relative to 16:9, so 2560x1080 gives
 * about 2.370 / 1.778 ≈ 1.333. It skips frames with zero size and only writes when the change
 * exceeds 0.001.
 */
using UnityEngine;

public class ParticleEffectScaler : MonoBehaviour
{
    public Transform MainEffectTransform;
    private const float referenceResolution = 1920f/1080f;
    
    private void Update()
    {
        float actualWidth = Screen.width;
        float actualHeight = Screen.height;
        if (actualWidth <= 0 || actualHeight <= 0)
        {
            return;
        }

        Vector3 scale = MainEffectTransform.localScale;
        float xValue = actualWidth / actualHeight / referenceResolution;
        
        
        float currentX = scale.x;
        if (!MathExtensions.FloatEquals(xValue, currentX, 0.001f))
        {
            scale.x = xValue;
            MainEffectTransform.localScale = scale;
        }
    }
}
