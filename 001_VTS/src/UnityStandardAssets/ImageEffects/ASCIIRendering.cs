/*
 * Image effect that redraws the camera image through ASCIIShader as character tiles taken from
 * CharTex. UpdateValues stores the settings in static fields shared by every instance, and it
 * switches the component off at strength 0.006 or below, so OnRenderImage runs only while the
 * effect shows. OnRenderImage lazily builds one shared material and feeds it a tile grid derived
 * from the screen size.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ASCIIRendering : MonoBehaviour
    {
        public Shader ASCIIShader;
        public Texture2D CharTex;

        private static Material asciiMaterial;
        private static float visibility;
        private static float mix;
        private static float size;
        public static Color color;

        public void UpdateValues(float strength, float characterVisibility, float charSize, Color overlayColor, float overlayColorStrength)
        {
            mix = strength;
            visibility = characterVisibility;
            size = charSize;

            color = overlayColor;
            // The overlay colour's alpha carries the overlay strength, later sent as
            // _monochromatic.
            color.a = overlayColorStrength;

            enabled = mix > 0.006f;
        }

        // Called by camera to apply image effect
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (asciiMaterial == null)
            {
                asciiMaterial = new Material(ASCIIShader);
                asciiMaterial.SetTexture("_CharTex", CharTex);
            }

            float w = Screen.width * size;
            float h = Screen.height * size;

            int charHeight = CharTex.height;
            // CharTex is read as a strip of square glyphs as tall as the texture. A 512x32 texture
            // gives 16 characters, and with size 1 on a 1920-wide screen numX is 60.
            int charCount = CharTex.width / (charHeight); // Character count.
            float numX = w / (charHeight); // How many characters horizontally.
            float numY = h / (charHeight); // How many characters vertically.

            asciiMaterial.SetFloat("_screenWidth", w);
            asciiMaterial.SetFloat("_screenHeight", h);
            asciiMaterial.SetFloat("_tilesX", numX);
            asciiMaterial.SetFloat("_tilesY", numY);
            asciiMaterial.SetFloat("_tilesW", charHeight);
            asciiMaterial.SetFloat("_tilesH", charHeight);
            asciiMaterial.SetFloat("_charCount", charCount);
            asciiMaterial.SetFloat("_monochromatic", color.a);
            asciiMaterial.SetFloat("_brightness", visibility);
            asciiMaterial.SetFloat("_mix", mix);
            asciiMaterial.SetColor("_Color", color);
            Graphics.Blit(source, destination, asciiMaterial);
        }
    }
}
