/*
 * Drives a SuperBlur component, clamping mix, blur and brightness and disabling it unless mix
 * times blur exceeds 0.0001; Awake starts it disabled.
 */
using UnityEngine;
using SuperBlur;

public class SuperBlurController : MonoBehaviour
{

  public SuperBlur.SuperBlur BlurObject;


  private void Awake()
  {
    Set(0, 0, 1);
  }

  public void Set(float mix, float blur, float brightness = 1)
  {
    BlurObject.brightness = brightness.ClampBetween(-3, 3);
    BlurObject.mix = mix.ClampBetween(0, 1);
    BlurObject.interpolation = blur.ClampBetween(0, 1);
    bool shouldBeEnabled = (mix * blur > 0.0001f);
    BlurObject.enabled = shouldBeEnabled;
  }
}
