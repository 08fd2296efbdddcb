/*
 * Copies each rendered camera frame into a private render texture that feeds the scene's
 * NdiSender, and still passes the frame on unchanged. TurnOn sets the on flag and can disable the
 * sender at once. The sender is only enabled inside OnRenderImage, after the texture exists and
 * has been assigned as its source. The texture takes the source size or a manual size, rounded
 * down, and in manual mode a fit material rescales the image into it.
 */
using UnityEngine;

namespace Klak.Ndi
{ 
    public class Live2DCamTexturePostProcess : MonoBehaviour
    {
        RenderTexture live2DRenderTexture;
        NdiSender sender;

        public Material colorTintMaterial;
    
        private bool on = false;

        public Material fitMaterial;
        public bool useManualSize = false;
        public int targetWidthManual = 1024;
        public int targetHeightManual = 576;

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // The sender is looked up on the first frame or the first TurnOn call, then cached.
            if (sender == null)
                sender = FindFirstObjectByType<Klak.Ndi.NdiSender>();

            if (on)
            {
                int width  = src.width;
                int height = src.height;
                
                // Potential target size
                int targetWidth  = useManualSize ? targetWidthManual  : width;
                int targetHeight = useManualSize ? targetHeightManual : height;

                // Round down to multiples of the snapping size
                int snapping = 16;
                // Width snaps down to a multiple of 16 and height to a multiple of 8, so 1366x769
                // becomes 1360x768.
                targetWidth  = snapping * (targetWidth / snapping);
                targetHeight = (snapping / 2) * (targetHeight / (snapping / 2));
        
                // Re-create the render texture if needed (so dimensions match blit target)
                if (live2DRenderTexture == null ||
                    live2DRenderTexture.width  != targetWidth ||
                    live2DRenderTexture.height != targetHeight)
                {
                    if (live2DRenderTexture != null)
                        Destroy(live2DRenderTexture);

                    // The texture matches the source's graphics format, and the new texture has to
                    // be handed to the sender again.
                    live2DRenderTexture = new RenderTexture(targetWidth, targetHeight, 0, src.graphicsFormat);
                    sender.sourceTexture = live2DRenderTexture;
                }

                if (useManualSize)
                {
                    // Compute aspect
                    float naturalAspect =  (float)targetWidth / (float)width;
                    // This is the vertical scale factor divided by the horizontal one: 1920x1080
                    // into 1024x576 gives 0.533/0.533 = 1.0, while 1920x1080 into 1024x1024 gives
                    // 0.948/0.533 ≈ 1.78.
                    float aspect = ( (float)targetHeight / (float)height ) / naturalAspect;
                    fitMaterial.SetFloat("_Aspect", aspect);
                    fitMaterial.SetFloat("_Fit", 0f);
                    Graphics.Blit(src, live2DRenderTexture, fitMaterial);
                }
                else
                {
                    // Blit as normal when not using manual size
                    Graphics.Blit(src, live2DRenderTexture);
                }

                // Turn NDI on if it's already off
                if (!sender.isActiveAndEnabled)
                {
                    sender.enabled = true;
                }
            }
            else
            {
                // Turn NDI off if it's on
                sender.enabled = false;
            }
        
            // This runs whether or not output is on, so the camera's own image passes through
            // unaltered.
            Graphics.Blit(src, dest);
        }
    
        private void OnDestroy()
        {
            if (live2DRenderTexture != null)
                Destroy(live2DRenderTexture);
        }

        public void TurnOn(bool newOn)
        {
            on = newOn;

            if (sender == null)
                sender = FindFirstObjectByType<Klak.Ndi.NdiSender>();

            if (!on)
            {
                sender.enabled = false;
            }
        }
    }
}
