/*
 * Shows viseme strength as the alpha of debug images while the config window is visible. Each
 * image blends an idle value with its viseme value, weighted by the fade level that
 * MicrophoneConfigItem pushes through SetUIIdleFade every frame. Viseme values come through the
 * static SetValues, which only accepts arrays of six values.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisemeDebug : MonoBehaviour
{
   private const int VISEME_COUNT = 6;
   private bool useAnimation = false;
   private static bool active = false;
   public RawImage[] visemeDebugImages;
   private Color debugDefaultColor;
   private static float[] visemeValues;
   private static float deactivatedUIFade = 0;
   
   void Start()
   {
      Deactivate();
      SetValues(new float[VISEME_COUNT]);
      debugDefaultColor = visemeDebugImages[0].color;
   }

   void Update()
   {
      if (ConfigWindowController.IsConfigWindowVisible() == false) return;
      
      for (int i = 0; i < visemeDebugImages.Length; i++)
      {
		 // Idle alpha is either a slow sine wave offset per image or a flat 0.02.
		 var animatedEmptyTime = useAnimation ? 0.7f * ((Mathf.Sin(Time.time * 2.25f + (i * 0.5f)) + 1.1f) / 3) : 0.02f;
         var visemeAmount = visemeValues[i].Map(0, 1, 0.05f, 1f);
         // With a fade of 0.5, idle 0.02 and viseme 1, the alpha is 0.01 + 0.5 = 0.51.
         var finalValue = (1 - deactivatedUIFade) * animatedEmptyTime + deactivatedUIFade * visemeAmount;
         
         debugDefaultColor.a = finalValue;
         visemeDebugImages[i].color = debugDefaultColor;
      }
   }

   public static void SetValues(params float[] newVisemeValues)
   {
      // Arrays of any other length are ignored and the previous values are kept.
      if (newVisemeValues.Length == VISEME_COUNT)
         visemeValues = newVisemeValues;
   }

   public static void Activate()
   {
      active = true;
   }

   public static void Deactivate()
   {
      active = false;
   }

   public static void SetUIIdleFade(float newFadeValue)
   {
      deactivatedUIFade = newFadeValue;
   }
}
