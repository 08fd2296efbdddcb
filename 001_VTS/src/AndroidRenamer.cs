/*
 * Provides three inspector buttons for an Android player folder rename, and each one ends by
 * writing a log line. Before that final log, the rename path rejects any context other than the
 * Windows editor outside play mode, and then rejects a null or blank AndroidBasePath.
 */
using UnityEngine;
using EditorCools;

public class AndroidRenamer : MonoBehaviour
{

	private const string LOG_TAG = "[AndroidRenamer]";

	private const string FOLDER_NORMAL = "AndroidPlayer";
	private const string FOLDER_RENAMED = "_renamed_AndroidPlayer";

	public string AndroidBasePath;
	public string AndroidPathCurrent;
	public string Command = "taskkill /im adb.exe /f     (admin) then instantly press button";

	[Button]
	private void original()
	{
		rename(true);
	}

	[Button]
	private void renamed()
	{
		rename(false);
	}

	[Button]
	private void open()
	{
		Debug.Log(LOG_TAG + " Function not available.");
	}

	private void rename(bool renameToOriginal)
	{
		// All three conditions must hold: running in the editor, not playing, and on Windows.
		if (!Application.isEditor || Application.isPlaying || !PlatformHelper.IsWindows)
		{
			Debug.LogError(LOG_TAG + " Can only rename folder on Windows in the Unity Editor while app is not running.");
			return;
		}

		if (AndroidBasePath == null || AndroidBasePath.IsNullOrEmptyOrWhitespace())
		{
			Debug.LogError(LOG_TAG + " Invalid base folder path.");
			return;
		}

		Debug.Log(LOG_TAG + " Function not available.");
	}
}
