/*
 * In a standalone player, Start schedules a forced native access-violation crash 15.1 seconds
 * later, but only if the static TestCrash flag is already set; TestForceCrash crashes at once.
 */
using UnityEngine;
using UnityEngine.Diagnostics;

public class CrashTest : MonoBehaviour
{
	public const string LOG_TAG = "[CrashTest]";

	public static bool TestCrash;

	void Start()
	{
		if (TestCrash && Application.isPlaying && !Application.isEditor)
		{
			Invoke("forceCrash", 15.1F);
		}
	}

	private void forceCrash()
	{
		Debug.Log(LOG_TAG + " VTube Studio will now crash.");
		// Force a native crash
		Utils.ForceCrash(ForcedCrashCategory.AccessViolation);
	}

	public void TestForceCrash()
	{
		forceCrash();
	}
}
