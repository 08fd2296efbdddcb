/*
 * Simulates a low frame rate by showing a held copy of the screen that is refreshed only when
 * asked. It also rolls a random screen-tear value at each refresh. Material, buffer, parameters
 * and the update flag are static, so every instance shares them and UpdateNow on any instance
 * triggers the next refresh for all of them.
 */
using UnityEngine;

public class LowFPSEffect : MonoBehaviour
{
    static Material shaderMaterial = null;
    public Shader ASCIIShader;

    private static RenderTexture screenHoldBuffer;

    private static float strength = 0;
    private static float screenTear = 0;
    private static float fpsBase = 0;
    private static float fpsRandom = 0;
    private static float timeValue = 0.01f;
    private static float screenTearRandom = 0.01f;

    public static bool updateNow = false;

    public void UpdateValues(float _strength, float _screenTear, float _fpsBase, float _fpsRandom)
    {
        strength = _strength;
        screenTear = _screenTear;
        fpsBase = _fpsBase;
        fpsRandom = _fpsRandom;
        
        // Strengths of 0.004 or less disable the component and stop the render callback.
        bool _on = strength > 0.004f;
        enabled = _on;
    }

    public void UpdateNow()
    {
        updateNow = true;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (shaderMaterial == null)
            shaderMaterial = new Material(ASCIIShader);

        bool renderTextureCreated = false;
        // The first-ever creation counts as a refresh so the held frame is not empty, but a later
        // resize replaces the buffer without copying into it here.
        if (screenHoldBuffer == null || screenHoldBuffer.width != source.width || screenHoldBuffer.height != source.height)
        {
            if (screenHoldBuffer != null)
                Destroy(screenHoldBuffer);
            else
                renderTextureCreated = true;
            
            screenHoldBuffer = new RenderTexture(source.descriptor);
            shaderMaterial.SetTexture("_HoldTex", screenHoldBuffer);
        }

        // The flag is consumed on the first frame that sees it, so one UpdateNow call gives
        // exactly one capture.
        bool shouldUpdateNow = updateNow || renderTextureCreated;
        if (shouldUpdateNow)
        {
            Graphics.Blit(source, screenHoldBuffer);
            updateNow = false;
        }
        
        if (shouldUpdateNow)
        {
            timeValue = Time.time;

            // With strength 1, fpsBase 30 and fpsRandom 0.5 this gives 0.09 + 0.04 + 0.17 + 0.175
            // = 0.475; lower base rates raise the chance.
            float screenTearChance = 0.09f + (0.04f * strength) + ((1 - (fpsBase / 60)) * 0.34f) + (fpsRandom * 0.35f);
            // The result is either 0, when the roll fails, or a random value from 0 to 1 that
            // stays fixed until the next refresh.
            screenTearRandom = RandomHelper.RandomFloat01Inclusive() * (RandomHelper.RollRandom(screenTearChance) ? 1 : 0);
        }

        shaderMaterial.SetFloat("_currentTime", timeValue);
        shaderMaterial.SetFloat("_strength", strength);
        shaderMaterial.SetFloat("_screenTear", screenTear);
        shaderMaterial.SetFloat("_screenTearR", screenTearRandom);
        shaderMaterial.SetFloat("_fpsBase", fpsBase);
        shaderMaterial.SetFloat("_fpsRandom", fpsRandom);
        shaderMaterial.SetInt("_updateNow", updateNow ? 1 : 0);
        Graphics.Blit(source, destination, shaderMaterial);
    }
}
