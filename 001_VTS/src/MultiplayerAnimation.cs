/*
 * Drives a Live2D scene of planets and cats that is shown only on desktop, and only while both the
 * user setting and the network window are on. Start registers seven faders, binds the static
 * parameter set to the model, starts a repeating timer and syncs the toggle with the saved config.
 * Each timer tick may start a coroutine that sets new random fader targets at staggered times, and
 * LateUpdate writes the fader values into the model parameters. Visibility changes go through
 * animationStateChanged, which shows the model at once but hides it only after a delay that
 * rechecks the state.
 */
using System.Collections;
using Lean.Gui;
using Live2D.Cubism.Framework;
using UnityEngine;

public class MultiplayerAnimation : MonoBehaviour
{
    
    [SerializeField] public Camera AnimationCamera;
    
    [SerializeField] public LeanToggle ShowAnimationToggle;

	[SerializeField] public GameObject Live2DModelHolderObject;
	
	[SerializeField] public Animator NetworkAnimationLive2DAnimator;
	[SerializeField] public Animator RenderedImageAnimator;

	private string LOG_TAG = "[MultiplayerAnimationScreen]";

	/// <summary>
	/// Updated once per LateUpdate; only the faders added to it in Start are updated through it.
	/// </summary>
	private ValueFaderContainer fadeContainer = new ValueFaderContainer();
    /// <summary>
    /// Each position fade holds an x/y target that the coroutine randomizes and LateUpdate scales
    /// into an offset around a fixed base position.
    /// </summary>
    private FadeVector2 earthPositonFade = new FadeVector2(5f,0f,0f);
    private FadeVector2 frogPlanetPositonFade =  new FadeVector2(5f,0f,0f);
    private FadeVector2 akariPlanetPositonFade =  new FadeVector2(5f,0f,0f);
    private FadeVector2 blackCatPositonFade =  new FadeVector2(5f,0f,0f);
    private FadeVector2 whiteCatPositonFade =  new FadeVector2(5f,0f,0f);
    /// <summary>
    /// The eye fades get a target of 0 or 1; the right-eye fade feeds only into the right eye,
    /// while eyeOpenFade scales both eyes.
    /// </summary>
    private FadeFloat eyeOpenFade = new FadeFloat(0.15f,1f);
    private FadeFloat eyeOpenFadeRightEye = new FadeFloat(0.15f,1f);

    /// <summary>
    /// animationShouldBeOn follows the user setting and networkWindowOn follows the window; the
    /// scene is shown only when both are true.
    /// </summary>
    private bool animationShouldBeOn = false;
    private bool networkWindowOn = false;

    private bool initialized = false;
    /// <summary>
    /// Stays true through the hide delay, so LateUpdate keeps writing parameters after
    /// planets_visible has already gone false.
    /// </summary>
    private bool animationShownAndActive = false;

	private void Start()
	{
		// Off desktop this returns before any fader, timer or parameter setup, and initialized
		// stays false.
		if (!PlatformHelper.IsDesktop)
		{
			animationShownAndActive = false;
			Live2DModelHolderObject.SetActive(false); // otherwise the model still might spawn overlapping in user's face
			return; // no multiplayer animations in non-PC mode for now, so just don't do any of this
		}
		
        // add the positions using the fade container

        fadeContainer.Add(earthPositonFade);
        fadeContainer.Add(frogPlanetPositonFade);
        fadeContainer.Add(akariPlanetPositonFade);
        fadeContainer.Add(blackCatPositonFade);
        fadeContainer.Add(whiteCatPositonFade);
        fadeContainer.Add(eyeOpenFade);
        fadeContainer.Add(eyeOpenFadeRightEye);

        // initialize static Live2D Parameter holder

        initializeLive2DParameters();

        // First call after 3 s, then every 3.21 s; one coroutine pass waits 2.2 s in total
        // (0.1+0.5+0.3+0.7+0.4+0.1+0.1), so a pass normally ends before the next starts.
        InvokeRepeating(nameof(setRandomTargetsRepeatedly), 3, 3.21f);

        animationShouldBeOn = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_SHOW_NET_ANIMATION, true);
        if (!animationShouldBeOn && ShowAnimationToggle.On)
        {
            ShowAnimationToggle.TurnOff();
        } else if (animationShouldBeOn && !ShowAnimationToggle.On)
        {
            ShowAnimationToggle.TurnOn();
        }
        
        // Set only after the toggle sync, so if TurnOff or TurnOn above reaches setOn, the value
        // just read from config is not written back.
        initialized = true;
        
        
    }

    private void setRandomTargetsRepeatedly()
    {
        // The !targetsSetOnce branch lets the first tick start a pass even when the scene is off;
        // that pass still sets nothing unless animationShownAndActive is true.
        if ((animationShouldBeOn && networkWindowOn) || !targetsSetOnce)
        {
            targetsSetOnce = true;
		    StartCoroutine(setRandomTargetsSequentially());
        }
    }

    private bool targetsSetOnce = false;
    
    private IEnumerator setRandomTargetsSequentially()
    {
        // Checked once when the pass starts, so a running pass keeps setting targets even if the
        // scene is hidden partway through.
        if (animationShownAndActive)
        {
        	
			// spread out over time to not be super in sync

	        yield return new WaitForSeconds(0.1f);

	        earthPositonFade.Target.x = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        earthPositonFade.Target.y = RandomHelper.RandomFloatPlusMinusOneInclusive();

	        yield return new WaitForSeconds(0.5f);
	        
	        frogPlanetPositonFade.Target.x = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        frogPlanetPositonFade.Target.y = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        
	        yield return new WaitForSeconds(0.3f);
	        
	        akariPlanetPositonFade.Target.x = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        akariPlanetPositonFade.Target.y = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        
	        yield return new WaitForSeconds(0.7f);
	        
	        blackCatPositonFade.Target.x = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        blackCatPositonFade.Target.y = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        
	        yield return new WaitForSeconds(0.4f);
	        
	        whiteCatPositonFade.Target.x = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        whiteCatPositonFade.Target.y = RandomHelper.RandomFloatPlusMinusOneInclusive();
	        
	        yield return new WaitForSeconds(0.1f);
	        
	        // A true roll sets the target to 0 (closed), otherwise to 1 (open).
	        eyeOpenFade.Target = RandomHelper.RollRandom(0.1f) ? 0 : 1;
	        
	        yield return new WaitForSeconds(0.1f);

	        eyeOpenFadeRightEye.Target = RandomHelper.RollRandom(0.08f) ? 0 : 1;
        }
    }

    private void initializeLive2DParameters()
    {
        // If this returns false, Ready stays false and LateUpdate skips every parameter write.
        if (!MultiplayerAnimationParams.InitializeWithModel(Live2DModelHolderObject.GetComponent<Live2D.Cubism.Core.CubismModel>()))
        {
            Debug.LogError("[VNet]" + LOG_TAG + " Failed to find some required Live2D parameters.");
        }
    }
    
    public void ShowAnimationToggleToggled(bool newValue)
    {
	    Debug.Log($"[VNet]{LOG_TAG} Toggled multiplayer animation {(newValue?"on":"off")}.");

		// Off desktop the toggle is only logged; the state and the saved config stay unchanged.
		if (PlatformHelper.IsDesktop) // no multiplayer animations in non-PC mode for now
        {
	        setOn(newValue); // handles statics
        }
    }
    
    public void LateUpdate()
    {
		if (animationShownAndActive && MultiplayerAnimationParams.Ready)
		{
			
			// The faders are updated before their values are read below, so this frame's writes
			// use the updated values.
			fadeContainer.Update();
			
			// this is hacky – but should keep it relatively stupid

			var transAmountWide = 0.11f;
			var transAmountRight = 0.07f;

			// Earth
			
			MultiplayerAnimationParams.EarthPositionX.BlendToValue(CubismParameterBlendMode.Override, 0.027f + earthPositonFade.Value.x * transAmountWide);
			MultiplayerAnimationParams.EarthPositionY.BlendToValue(CubismParameterBlendMode.Override, 0.010f + earthPositonFade.Value.y * transAmountWide);
			// Sizes and helmet reflections are fixed values that are rewritten every frame with
			// Override, which replaces whatever the parameter held.
			MultiplayerAnimationParams.EarthSize.BlendToValue(CubismParameterBlendMode.Override, 0.072f);
			
			// Akari Planet
			
			MultiplayerAnimationParams.AkariPlanetPositionX.BlendToValue(CubismParameterBlendMode.Override, 0.051f + akariPlanetPositonFade.Value.x * transAmountRight);
			MultiplayerAnimationParams.AkariPlanetPositionY.BlendToValue(CubismParameterBlendMode.Override, 0.619f + akariPlanetPositonFade.Value.y * transAmountRight);
			MultiplayerAnimationParams.AkariPlanetSize.BlendToValue(CubismParameterBlendMode.Override, -1f);
			
			// Frog Planet
			
			MultiplayerAnimationParams.FrogPlanetPositionX.BlendToValue(CubismParameterBlendMode.Override, -0.145f + frogPlanetPositonFade.Value.x * transAmountRight);
			MultiplayerAnimationParams.FrogPlanetPositionY.BlendToValue(CubismParameterBlendMode.Override, 0.386f + frogPlanetPositonFade.Value.y * transAmountRight);
			MultiplayerAnimationParams.FrogPlanetSize.BlendToValue(CubismParameterBlendMode.Override, -0.438f);
			
			// Cat White
			
			MultiplayerAnimationParams.CatWhitePositionX.BlendToValue(CubismParameterBlendMode.Override, 0.491f + whiteCatPositonFade.Value.x * transAmountRight);
			MultiplayerAnimationParams.CatWhitePositionY.BlendToValue(CubismParameterBlendMode.Override, -0.012f + whiteCatPositonFade.Value.y * transAmountRight);
			MultiplayerAnimationParams.CatWhiteSize.BlendToValue(CubismParameterBlendMode.Override, -0.309f);
			MultiplayerAnimationParams.CatWhiteHelmetReflection.BlendToValue(CubismParameterBlendMode.Override, 0.261f);
			
			// Cat Black
			
			MultiplayerAnimationParams.CatBlackPositionX.BlendToValue(CubismParameterBlendMode.Override, 0.378f + blackCatPositonFade.Value.x * transAmountRight);
			MultiplayerAnimationParams.CatBlackPositionY.BlendToValue(CubismParameterBlendMode.Override, 0.299f + blackCatPositonFade.Value.y * transAmountRight);
			MultiplayerAnimationParams.CatBlackSize.BlendToValue(CubismParameterBlendMode.Override, -1.0f);
			MultiplayerAnimationParams.CatBlackHelmetReflection.BlendToValue(CubismParameterBlendMode.Override, 0.261f);
			
			// Shared

			MultiplayerAnimationParams.EyeLOpen.BlendToValue(CubismParameterBlendMode.Multiply, eyeOpenFade.Value);
			MultiplayerAnimationParams.EyeROpen.BlendToValue(CubismParameterBlendMode.Multiply, eyeOpenFade.Value * eyeOpenFadeRightEye.Value);
			
		}
    }

    public void NetworkWindowOpenStateChanged(bool open)
    {
	    
	    networkWindowOn = open;
        animationStateChanged();
	    
    }

    void setOn(bool newValue)
    {
        animationShouldBeOn = newValue;
        animationStateChanged();
		if (initialized)
		{
			ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_SHOW_NET_ANIMATION, animationShouldBeOn);
		}
    }

    void animationStateChanged()
    {

	    if (!PlatformHelper.IsDesktop)
	    {
		    animationShownAndActive = false;
		    Live2DModelHolderObject.SetActive(false);
		    return; // no multiplayer animations in non-PC mode for now
	    }

	    // Cancels a pending hide, so turning off and back on within 1.6 s does not hide the model
	    // after it was shown again.
	    CancelInvoke(nameof(deactivateAnimationGameObjectDelayed));

	    var stateOn = animationShouldBeOn && networkWindowOn;
	    if (stateOn)
	    {
		    animationShownAndActive = true;
		    Live2DModelHolderObject.SetActive(true);
	    }
	    else
	    {
		    // planets_visible goes false at once, but the model is hidden only 1.6 s later, after
		    // both flags are checked again.
		    Invoke(nameof(deactivateAnimationGameObjectDelayed), 1.6f);
	    }
	    RenderedImageAnimator.SetBool("planets_visible", stateOn);
    }

    private void deactivateAnimationGameObjectDelayed()
    {
	    // in case the state has changed since this was invoked – don't hide now!
	    if (!animationShouldBeOn || !networkWindowOn)
	    {
		    animationShownAndActive = false;
		    Live2DModelHolderObject.SetActive(false);
	    }
    }
}
