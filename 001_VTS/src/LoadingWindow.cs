/*
 * Loading screen that shows the app version, keeps one of two logos at random, and on error shows
 * the message and switches its animator to the abort state.
 */
using TMPro;
using UnityEngine;

public class LoadingWindow : MonoBehaviour
{

	private const float SPECIAL_LOGO_CHANCE = 0.01f;

	public TextMeshProUGUI VersionText;
	public TextMeshProUGUI ErrorText;
	public Animator LoadingWindowAnimator;

	public GameObject VTubeStudioLogo_A;
	public GameObject VTubeStudioLogo_B;



	// Use this for initialization
	void Awake()
	{
		VersionText.text = "v" + Application.version;
		ErrorText.text = "";
	}

	// Use this for initialization
	void Start()
	{
		// With a 1% chance logo A is destroyed so logo B shows; otherwise B is destroyed.
		if (RandomHelper.RollRandom(SPECIAL_LOGO_CHANCE))
		{
			Destroy(VTubeStudioLogo_A); //use special logo
		}
		else
		{
			Destroy(VTubeStudioLogo_B); //use normal logo
		}
	}

	public void ShowLoadingError(string errorText)
	{
		ErrorText.text = "Error: " + errorText;
		LoadingWindowAnimator.SetBool("AbortLoading", true);
	}
}
