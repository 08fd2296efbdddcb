/*
 * Hides or destroys scene objects by tag, based on the platform, inspector switches and the build
 * type of a SceneCheck object in the scene. DoCleanup runs a fixed series of tag passes, and Awake
 * runs it when cleanOnStartup is set. Some passes depend on a bool switch; others, such as the
 * non-iOS, non-Android, beta and private-beta passes, run whenever their platform or build
 * condition holds. The smartphone and ARM Mac passes deactivate objects before destroying them,
 * since Unity's Destroy takes effect only at the end of the frame.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Deactivates or deletes objects with the specific Unity Tags, on Awake().
/// </summary>
public class SceneCleaner : MonoBehaviour
{

	/// <summary>
	/// When false, DoCleanup runs only when something calls it.
	/// </summary>
	public bool cleanOnStartup;

	public bool doDelete;
	public bool doDeactivate;
	public bool doDeactivateOnDesktop;
	public bool doDeactivateOnSmartphone;
	public bool doDeleteOnSmartphone;
	public bool doDeleteOnARMMac;

	/// <summary>
	/// Each tag below is used by the matching pass in DoCleanup; the ones without a bool switch run
	/// on platform or build alone.
	/// </summary>
	public string deleteTag;
	public string deactivateTag;
	public string deactivateOnDesktopTag;
	public string deactivateOnSmartphoneTag;
	public string deleteOnSmartphoneTag;
	public string deleteOnARMMacTag;
	public string deleteOnSmartphoneAndARMMacTag;
	public string deleteIfNotRunningOnIOSTag;
	public string deleteIfNotRunningOnAndroidTag;
	
	public string betaTag;
	public string privateBetaTag;

	public void DoCleanup()
	{
		// Get Build Type
		SceneCheck sc = FindFirstObjectByType<SceneCheck>();
		// With no SceneCheck, both flags are false and the build counts as a release, so beta and
		// private-beta objects are destroyed.
		bool isNotRelease = sc != null && sc.Type != SceneCheck.BuildType.Release;
		bool isPrivateBeta = sc != null && sc.Type == SceneCheck.BuildType.PrivateBeta;

		if (doDeactivate)
		{
			GameObject
				.FindGameObjectsWithTag(deactivateTag)
				.ToList()
				.ForEach(x => x.SetActive(false));
		}

		if (PlatformHelper.IsDesktop && doDeactivateOnDesktop)
		{
			GameObject
				.FindGameObjectsWithTag(deactivateOnDesktopTag)
				.ToList()
				.ForEach(x => x.SetActive(false));
		}

		if (PlatformHelper.IsSmartphone && doDeactivateOnSmartphone)
		{
			GameObject
				.FindGameObjectsWithTag(deactivateOnSmartphoneTag)
				.ToList()
				.ForEach(x => x.SetActive(false));
		}
		// On any platform other than iPhone, objects with this tag are deactivated, not destroyed.
		if(!PlatformHelper.IsIphone)
		{
			GameObject
				.FindGameObjectsWithTag(deleteIfNotRunningOnIOSTag)
				.ToList()
				.ForEach(x => x.SetActive(false));
		}
		// On any platform other than Android, objects with this tag are destroyed.
		if (!PlatformHelper.IsAndroid)
		{
			GameObject
				.FindGameObjectsWithTag(deleteIfNotRunningOnAndroidTag)
				.ToList()
				.ForEach(x => Destroy(x)); // delete
		}

		// The shared smartphone-and-ARM-Mac tag is cleared here for smartphones and again in the
		// Mac pass below.
		if (PlatformHelper.IsSmartphone && doDeleteOnSmartphone)
		{
			// Deactivate first to avoid issues in development
			GameObject
				.FindGameObjectsWithTag(deleteOnSmartphoneTag)
				.ToList()
				.ForEach(x => x.SetActive(false));
			GameObject
				.FindGameObjectsWithTag(deleteOnSmartphoneTag)
				.ToList()
				.ForEach(x => Destroy(x));

			GameObject
				.FindGameObjectsWithTag(deleteOnSmartphoneAndARMMacTag)
				.ToList()
				.ForEach(x => x.SetActive(false));
			GameObject
				.FindGameObjectsWithTag(deleteOnSmartphoneAndARMMacTag)
				.ToList()
				.ForEach(x => Destroy(x));
		}

		if (PlatformHelper.IsMac)
		{
			// Applies to ARM Macs and to Macs where MacSupportsAVX reports false.
			if (PlatformHelper.IsMacWithARM || PlatformHelper.MacSupportsAVX == false)
			{
				if (doDeleteOnARMMac)
				{
					// Deactivate first to avoid issues in development
					GameObject
						.FindGameObjectsWithTag(deleteOnARMMacTag)
						.ToList()
						.ForEach(x => x.SetActive(false));
					GameObject
						.FindGameObjectsWithTag(deleteOnARMMacTag)
						.ToList()
						.ForEach(x => Destroy(x));

					GameObject
						.FindGameObjectsWithTag(deleteOnSmartphoneAndARMMacTag)
						.ToList()
						.ForEach(x => x.SetActive(false));
					GameObject
						.FindGameObjectsWithTag(deleteOnSmartphoneAndARMMacTag)
						.ToList()
						.ForEach(x => Destroy(x));
				}
			}
		}

		// Runs on every platform when doDelete is set.
		if (doDelete)
		{
			GameObject
				.FindGameObjectsWithTag(deleteTag)
				.ToList()
				.ForEach(x => Destroy(x));
		}

		// Beta objects survive only in a build whose type is not Release.
		if (!isNotRelease) // Dont show beta tagged game objects in production scene
		{
			GameObject
				.FindGameObjectsWithTag(betaTag)
				.ToList()
				.ForEach(x => Destroy(x));
		}
		// Private-beta objects survive only in a PrivateBeta build.
		if (!isPrivateBeta) // Dont show private-beta tagged game objects in production or beta scene
		{
			GameObject
				.FindGameObjectsWithTag(privateBetaTag)
				.ToList()
				.ForEach(x => Destroy(x));
		}
	}

	/// <summary>
	/// Without cleanOnStartup, nothing is cleaned until DoCleanup is called.
	/// </summary>
	private void Awake()
	{
		// This should be called before other scripts run (such as PlatformHelper) since it (e.g.) could activate/deactivate objects
		if (cleanOnStartup)
		{
			DoCleanup();
		}
	}
}
