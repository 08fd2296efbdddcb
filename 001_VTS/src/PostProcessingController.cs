/*
 * Fades the global post-processing strength toward 0 or 1 and pushes each frame's value into
 * PostProcessingEffects. SetActive picks the target and opens a seven-second window, restarted on
 * each call, in which Update runs the SmoothDamp step; outside that window the value stays frozen.
 * Other code reads the target, smoothed value and on/off state through the getters.
 */
using UnityEngine;

public class PostProcessingController : SingletonMonoBehaviour<PostProcessingController>
{

  private const float PP_OFF_LIMIT = 0.005f;
  public const string TAG = "[PostProcessing]";

  private bool activated;
  private bool fadeActive;

  private float targetStrength = 0;
  private float realSmoothedStrength = 0;

  /// <summary>
  /// Carried between frames by Mathf.SmoothDamp; it must persist across calls for the damping to
  /// stay continuous.
  /// </summary>
  private float realStrengthVelocity = 0; // SmoothDamp

  private PostProcessingEffects postProcessingEffects;
  private PostProcessingUICard postProcessingUI;




  private void Awake()
  {
    InitializeSingleton(this);
  }


  private void Start()
  {
    postProcessingEffects = SingletonMonoBehaviour<PostProcessingEffects>.Instance();
    postProcessingUI = SingletonMonoBehaviour<PostProcessingUICard>.Instance();
  }


  private void Update()
  {
    if (fadeActive)
    {
      doFading();
    }
  }

  private void doFading()
  {
    const float MULTI = 0.47f;
    // FADE_TIME is a shared static that PostProcessingEffects sets to 0 whenever a config window
    // item changes, which shortens this smoothing for later fades.
    float neededTime = PostProcessingConstants.FADE_TIME * MULTI;
    realSmoothedStrength = Mathf.SmoothDamp(realSmoothedStrength, targetStrength, ref realStrengthVelocity, neededTime).Clamp01();
    
    // SmoothDamp only approaches the target, so the value is snapped to make exactly 1 (or 0)
    // reachable for readers that compare for equality.
    if (Mathf.Abs(realSmoothedStrength - targetStrength) <= 0.00005f)
    {
      realSmoothedStrength = targetStrength;
    }

    // Anything at or below 0.005 counts as off, e.g. 0.004 becomes 0, so effects get a true zero
    // weight.
    realSmoothedStrength = (realSmoothedStrength <= PP_OFF_LIMIT ? 0 : realSmoothedStrength);

    postProcessingEffects.UpdateWeight(realSmoothedStrength);
  }

  private void startFade()
  {
    fadeActive = true;
    CancelInvoke(nameof(fadeDone));
    Invoke(nameof(fadeDone), 7f);
  }

  private void fadeDone()
  {
    fadeActive = false;
  }





  public void SetActive(bool newActive)
  {
    activated = newActive;
    targetStrength = (activated ? 1 : 0);

    startFade();
  }




  // API

  /// <summary>
  /// API
  /// </summary>
  public float GetTargetStrength()
  {
    return targetStrength;
  }

  /// <summary>
  /// API
  /// </summary>
  public float GetRealSmoothedStrength()
  {
    return realSmoothedStrength;
  }

  /// <summary>
  /// API
  /// </summary>
  public bool GetActive()
  {
    return activated;
  }


  public int GetNumEffectsOn()
  {
    return postProcessingEffects.EffectState.ActiveEffectCount();
  }



  /// <summary>
  /// API
  /// </summary>
  public bool CanChangePostProcessingConfigsRightNow()
  {
    // False until Start has fetched both singletons, on platforms without post-processing, or
    // while a post-processing window is open.
    if (!PlatformHelper.SupportsPostProcessing || postProcessingEffects == null
    || postProcessingEffects == null || postProcessingUI == null)
    {
      return false;
    }

    if (postProcessingUI.AnyPostProcessingWindowOpen())
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// API
  /// </summary>
  public PostProcessingEffectState API_GetEffectState()
  {
    return postProcessingEffects.EffectState;
  }

}
