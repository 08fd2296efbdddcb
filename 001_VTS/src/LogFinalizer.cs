/*
 * Writes a final log line with the logger's line and character totals and the app's uptime.
 */
using UnityEngine;

public class LogFinalizer : MonoBehaviour
{
  int uptimeSeconds = 1;

  private void OnApplicationQuit()
  {
    // Uptime is captured at quit and kept at least 1 second; if OnDestroy runs without a quit, the
    // default of 1 second is reported.
    uptimeSeconds = ((int)Time.realtimeSinceStartup).ClampBetween(1, int.MaxValue);
  }

  private void OnDestroy()
  {
    long xL = Logger.GetTotalCurrentLogLines();
    long cL = Logger.GetTotalCurrentLogChars();

    // Example: 90061 seconds gives 1 day, 1 hour, 1 minute, 1 second; days are capped at 100.
    int days =		Mathf.FloorToInt(uptimeSeconds / (60 * 60 * 24	)).ClampBetween(0, 100);
    int hours =		Mathf.FloorToInt((uptimeSeconds % (60 * 60 * 24)) / (60 * 60));
    int minutes =	Mathf.FloorToInt((uptimeSeconds % (60 * 60)) / 60);
    int seconds =	Mathf.FloorToInt(uptimeSeconds % 60);
    string uptime =
      $"{days} day{days.Plural()}, " +
      $"{hours} hour{hours.Plural()}, " +
      $"{minutes} minute{minutes.Plural()}, " +
      $"{seconds} second{seconds.Plural()}";

    Debug.Log($"[Logger] VTube Studio is shutting down. Finalizing log (lines: {xL}, characters: {cL}). VTube Studio was running for {uptime}.");
  }
}
