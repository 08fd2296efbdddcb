/*
 * Measures frame rate over two windows driven by unscaled frame time: a slow one of about 0.67 s
 * behind GetFPS and GetFPSString, and a fast one of about 0.16 s whose value goes to
 * FramerateValueProvider. Update counts frames and time, logFPS periodically logs the slow string,
 * and on smartphones a pause or resume clears every counter.
 */
using kleberswf.tools.miniprofiler;
using System;
using UnityEngine;

public class FPSCalculator : MonoBehaviour
{
  private const string LOG_TAG = "[FPS-Log]";

  private float fpsUpdatsPerSecond = 1.5f;
  private float fpsUpdatsPerSecond_Fast = 6.43f;

  private float fps = 0;
  private float fps_Fast = 0;
  private string currentFPSString;
  private string currentFPSString_Fast;
  private int frameCount;
  private int frameCount_Fast;
  float dt;
  float dt_Fast;

  int logCounter;

  bool gameWasJustPausedOrUnpausedMobile;

  void Start()
  {
    InvokeRepeating(nameof(logFPS), 26.5f, 60f);
  }

  void Update()
  {
    frameCount++;
    frameCount_Fast++;

    float updatedDeltaTime = Time.unscaledDeltaTime;
    if (gameWasJustPausedOrUnpausedMobile)
    {
      // The first frame after a mobile pause or resume adds no time, since its delta would span
      // the whole time away.
      updatedDeltaTime = 0f;
      gameWasJustPausedOrUnpausedMobile = false;
    }

    dt += updatedDeltaTime;
    dt_Fast += updatedDeltaTime;

    if (dt > (1.0 / fpsUpdatsPerSecond))
    {
      fps = frameCount / dt;
      currentFPSString = Math.Round(fps, 1).ToString("0.0");

      frameCount = 0;
      // Subtracting one window instead of zeroing carries the overshoot forward; e.g. 40 frames in
      // 0.70 s gives 57.1 FPS and leaves about 0.033 s.
      dt -= (1.0f / fpsUpdatsPerSecond);
    }

    if (dt_Fast > (1.0 / fpsUpdatsPerSecond_Fast))
    {
      fps_Fast = frameCount_Fast / dt_Fast;
      currentFPSString_Fast = Math.Round(fps_Fast, 1).ToString("0.0");

      frameCount_Fast = 0;
      dt_Fast -= (1.0f / fpsUpdatsPerSecond_Fast);

      FramerateValueProvider.SetFPS(fps_Fast);
    }
  }

  public float GetFPS()
  {
    return fps;
  }

  public string GetFPSString()
  {
    return currentFPSString;
  }
  private void logFPS()
  {
    // Logs calls 1 to 10, then only every tenth call after that.
    if (logCounter < 10 || (logCounter % 10) == 0)
      Debug.Log(LOG_TAG + " Current FPS (measured): " + GetFPSString());

    logCounter++;
  }

  private void OnApplicationPause(bool paused)
  {
    if (PlatformHelper.IsSmartphone)
    {
      frameCount = 0;
      frameCount_Fast = 0;
      dt = 0f;
      dt_Fast = 0f;
      fps = 0;
      fps_Fast = 0;
      gameWasJustPausedOrUnpausedMobile = true;
    }
  }
}
