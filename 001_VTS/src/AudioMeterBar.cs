/*
 * Drives a meter bar shader through a per-object copy of the RawImage material, so setting the
 * level on one bar does not change other bars sharing the original material. The level is clamped
 * to 0..1 and sent to the shader together with the yellow and red thresholds on every change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class AudioMeterBar : MonoBehaviour
{
    private RawImage meterRawImage;
    private Material meterMaterialInstance;

    private void Awake()
    {
        meterRawImage = GetComponent<RawImage>();
        meterMaterialInstance = Instantiate(meterRawImage.material);
        meterRawImage.material = meterMaterialInstance;

        applyProperties();
    }

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float value = 0.5f;
    private static readonly int ValueID = Shader.PropertyToID("_Value");

    public float yellowThreshold = 0.67561f;
    private static readonly int YellowID = Shader.PropertyToID("_YellowThreshold");
    public float redThreshold = 0.85021f;
    private static readonly int RedID = Shader.PropertyToID("_RedThreshold");

    public void SetValue(float newValue)
    {
        value = Mathf.Clamp01(newValue);
        applyProperties();
    }

    private void applyProperties()
    {
        // Until Awake has made the material copy there is nothing to write to, so calls before
        // then are ignored.
        if(meterMaterialInstance == null)
            return;

        meterMaterialInstance.SetFloat(ValueID, value);
        meterMaterialInstance.SetFloat(YellowID, yellowThreshold);
        meterMaterialInstance.SetFloat(RedID, redThreshold);
    }

    public void ClearNow()
    {
        value = 0;
        applyProperties();
    }
}
