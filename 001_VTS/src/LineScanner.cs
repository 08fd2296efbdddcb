/*
 * Sweeps a colored line across the screen in one of four directions, then waits and repeats. Each
 * frame step grows by stepSize out of steps to give the line position. The Line material updates a
 * persistent hold buffer from the source and the previous buffer contents, and the Combine
 * material draws the line over the live source. When a sweep passes the end, a countdown holds the
 * line off-screen for waitBetweenScans plus fadeOutSeconds, and the line fades during the final
 * fadeOutSeconds. SetOn and a direction change both restart the sweep.
 */
using UnityEngine;

public class LineScanner : MonoBehaviour
{
    public Shader LineScannerShader_Clear;
    public Shader LineScannerShader_Line;
    public Shader LineScannerShader_Combine;

    /// <summary>
    /// Persistent across frames and read back by the Line pass, so its contents carry over from one
    /// frame to the next; recreated only when the source size changes.
    /// </summary>
    public RenderTexture screenHoldBuffer;
    public RenderTexture screenHoldBuffer2;

    public Material shaderMaterial_Clear;

    public Material shaderMaterial_Line;

    public Material shaderMaterial_Combine;

    private int direction;
    private int directionLastFrame;
    private Color lineColor = Color.black;
    /// <summary>
    /// Starts below zero so the first progress value is slightly negative, for example -5/1024.
    /// </summary>
    private int step = StartStep;
    private float steps = 1024;
    private int stepSize = 4;
    private float strength = 0;
    private float lineSize = 0.1f;
    /// <summary>
    /// Seconds left in the pause between sweeps; -1 or below means a sweep is running.
    /// </summary>
    private float overAndWaitingForSeconds = -1;
    private float waitBetweenScans = 3f;
    private const int StartStep = -5;
    private const float fadeOutSeconds = 0.2147f;

    /// <summary>
    /// Turning off resets the sweep, and an off-to-on change also cancels any pending pause so the
    /// effect starts a fresh sweep at once.
    /// </summary>
    public void SetOn(float _strength)
    {
        bool old = enabled;
        strength = MathExtensions.Clamp01(MathExtensions.Clamp01(_strength));
        bool _on = strength > 0f;
        enabled = _on;
        if (!_on)
        {
            step = StartStep;
        }

        if (_on && !old)
        {
            overAndWaitingForSeconds = -1;
            step = StartStep;
        }
    }
    
    public void SetEffectValues(int _direction, int _scanStepCount, int _scanStepSize, Color _scanLineColor, float _scanLineSize, float _waitBetweenScansSecs)
    {
        // Callers pass directions 1 to 4, which are stored as 0 to 3.
        direction = MathExtensions.ClampBetween(_direction, 1, 4) - 1;
        steps = _scanStepCount;
        stepSize = _scanStepSize;
        lineColor = _scanLineColor;
        lineSize = _scanLineSize;
        waitBetweenScans = _waitBetweenScansSecs;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Materials are created the first time a frame is rendered rather than in Awake.
        if (shaderMaterial_Clear == null)
        {
            shaderMaterial_Clear = new Material(LineScannerShader_Clear);
            shaderMaterial_Line = new Material(LineScannerShader_Line);
            shaderMaterial_Combine = new Material(LineScannerShader_Combine);
        }

        // Counts down every frame, whether or not a pause is running.
        overAndWaitingForSeconds -= Time.deltaTime;
        
        // Point filtering keeps the held buffer's pixels from being smoothed when they are
        // sampled.
        if (screenHoldBuffer == null || screenHoldBuffer.width != source.width || screenHoldBuffer.height != source.height)
        {
            if (screenHoldBuffer != null)
            {
                Destroy(screenHoldBuffer);
                Destroy(screenHoldBuffer2);
            }
            
            screenHoldBuffer = new RenderTexture(source.descriptor);
            screenHoldBuffer2 = new RenderTexture(source.descriptor);
            screenHoldBuffer.filterMode = FilterMode.Point;
            screenHoldBuffer2.filterMode = FilterMode.Point;
        }
        
        // With step 100, steps 1024 and stepSize 4, progress is about 0.0977 and progressEnd about
        // 0.1016.
        float progress = (float)step / steps;

        float progressEnd = progress + (float)stepSize / steps;
        if (direction != directionLastFrame)
        {
            overAndWaitingForSeconds = -1;
            directionLastFrame = direction;
            step = StartStep;
        }

        // Passing the end starts the pause at waitBetweenScans + fadeOutSeconds; the step is then
        // held at 0 while the pause runs.
        if (step > steps)
        {
            step = StartStep;
            overAndWaitingForSeconds = waitBetweenScans + fadeOutSeconds;
        }
        
        // Caps the remaining pause if waitBetweenScans was lowered during a pause.
        if (overAndWaitingForSeconds > (waitBetweenScans)  + fadeOutSeconds)
        {
            overAndWaitingForSeconds = (waitBetweenScans) + fadeOutSeconds;
        }

        if (direction is < 0 or > 3)
        {
            direction = 0;
        }

        // Values of 1.1 place the line past the end of the screen, so nothing is drawn while
        // paused.
        if (overAndWaitingForSeconds > 0)
        {
            progress = 1.1f;
            progressEnd = 1.1f;
            step = 0;
        }
        
        // Stays 1 until fewer than fadeOutSeconds (0.2147) of the pause remain, then drops from 1
        // toward 0 as the pause ends, and returns to 1 once the next sweep starts.
        float fadeOut = (overAndWaitingForSeconds <= 0) ? 1 : MathExtensions.MapAndClamp(MathExtensions.ClampBetween(overAndWaitingForSeconds, 0, fadeOutSeconds), fadeOutSeconds, 0f, 1f, 0f);

        // 线扫
        shaderMaterial_Line.SetTexture("_BufferTex", screenHoldBuffer);
        shaderMaterial_Line.SetFloat("_progress", progress);
        shaderMaterial_Line.SetFloat("_progressEnd", progressEnd);
        shaderMaterial_Line.SetInt("_dir", direction);
        
        // Directions 0 and 1 count as horizontal; other directions divide the line thickness by
        // the screen aspect, so lineSize 1 at 16:9 gives 0.02/1.778, about 0.0113.
        bool isHorizontal = direction is 0 or 1;
        float aspect = Screen.height == 0 ? 1 : (float)Screen.width / (float)Screen.height;
        
        float _end = progressEnd;
        // This second edge lies just beyond progressEnd and is passed as _progressEnd, with
        // progressEnd itself passed as _progress.
        float _start = _end + (lineSize * .02f) / (isHorizontal ? 1 : aspect);
        float _strength = 1f;

        
        shaderMaterial_Combine.SetTexture("_BufferTex", source);

        shaderMaterial_Combine.SetFloat("_progress", _end);
        shaderMaterial_Combine.SetFloat("_progressEnd", _start);
        // The final mix is the effect strength times the fade.
        shaderMaterial_Combine.SetFloat("_mix", MathExtensions.Clamp01(_strength * fadeOut * strength));
        shaderMaterial_Combine.SetColor("_lineColor", lineColor);
        shaderMaterial_Combine.SetInt("_dir", direction);
        
        step += stepSize;
        
        // Three passes in this order: the Line shader writes into the spare buffer, that result is
        // copied back into the hold buffer for the next frame, and Combine draws the line over the
        // live source.
        Graphics.Blit(source, screenHoldBuffer2, shaderMaterial_Line);
        Graphics.Blit(screenHoldBuffer2, screenHoldBuffer);
        Graphics.Blit(screenHoldBuffer, destination, shaderMaterial_Combine);
    }
}
