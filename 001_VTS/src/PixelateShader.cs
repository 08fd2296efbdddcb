/*
 * Sets the material's pixel size by platform, larger on desktop, and a DPI factor from the
 * screen's DPI at start.
 */
using UnityEngine;
 
public class PixelateShader : MonoBehaviour
{
    public Material material;
    public int screenDPI = 1;

    private void Start()
    {
        if (PlatformHelper.IsDesktop)
        {
            material.SetFloat("_PixelSize", 22.5f);
        } else
        {
            material.SetFloat("_PixelSize", 4.5f);
        } 
        SetDPI();
    }

    private void SetDPI()
    {
        // Integer division by 50: 144 DPI gives 2; anything under 50 gives 0, replaced by 1.
        int DPIValue = (int)(Screen.dpi / 50);
        if (DPIValue <= 0.01F) { DPIValue = 1; }

        material.SetFloat("_DPI", DPIValue);
        screenDPI = DPIValue;

        Debug.Log("Screen DPI: " + Screen.dpi);
        
    }
}
