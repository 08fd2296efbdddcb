/*
 * Mirrors each rendered camera frame into a render texture that a SpoutSender publishes, and still
 * lets the frame reach its destination. The copy can be flipped horizontally and passed through a
 * color-repair material keyed to the background camera's color. TurnOn, SetFlipped and SetName act
 * only on Windows. TurnOn also enables or disables this component, while the sender itself is
 * switched on inside OnRenderImage once its source texture is ready. On destroy or application
 * quit, the texture is released and the sender disabled.
 */
using Klak.Spout;
using UnityEngine;
using UnityEngine.Rendering;

namespace Klak.Ndi
{ 
    public class SpoutSenderVTS : MonoBehaviour
    {
        public SpoutSender spoutSender;
        public TransparencyManager TransparencyController;

        public const string DEFAULT_CAM_NAME = "VTubeStudioSpout";

        public bool repairColor;
        public Material ColorRepairMaterial;

        private static readonly Vector2 xFlippedScale = new Vector2(-1f, 1f);
        public static readonly Vector2 xFlippedOffset = new Vector2(1f, 0f);

        RenderTexture spoutRenderTexture;

        private bool on = false;
        private bool flipped = false;

        private static Camera backgroundCamera;
        
        void Awake()
        {
            if (PlatformHelper.IsDesktop)
            {
                // The background camera is kept in a static field, and its background color is
                // read every frame as the repair material's _Key.
                backgroundCamera = TransparencyController.backgroundCamera;
                //Duplicate so the actual chroma color doesn't get changed.
                ColorRepairMaterial = new Material(ColorRepairMaterial); 
            }
        }

        void Start()
        {
            if (PlatformHelper.IsDesktop) {
                // Registered so the texture is freed and the sender stopped before exit;
                // appWantsToQuit returns true, so the quit goes ahead.
                Application.wantsToQuit += appWantsToQuit;
            }
        }

            void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (on)
            {
                if ( !PlatformHelper.IsWindows ) {
                    return;
                }

                int width  = src.width;
                int height = src.height;
        
                // Re-create the render texture if needed (so dimensions match blit target)
                if (spoutRenderTexture == null ||
                    spoutRenderTexture.width  != width ||
                    spoutRenderTexture.height != height)
                {
                    if (spoutRenderTexture != null)
                        Destroy(spoutRenderTexture);

                    // The texture is recreated whenever the source size changes and reassigned to
                    // the sender.
                    spoutRenderTexture = new RenderTexture(width, height, 0, src.graphicsFormat);
                    spoutSender.sourceTexture = spoutRenderTexture;
                }

                if (flipped)
                {
                    // A scale of (-1,1) with offset (1,0) maps u to 1-u, which mirrors the image
                    // left to right.
                    Graphics.Blit(src, spoutRenderTexture, xFlippedScale, xFlippedOffset);
                    if ( repairColor ) {
                        ColorRepairMaterial.SetColor( "_Key", backgroundCamera.backgroundColor );
                        // The repair pass reads the mirrored copy from a temporary texture and
                        // writes it back into spoutRenderTexture, so the pass never reads and
                        // writes the same texture; the temporary is released straight after.
                        RenderTexture mirroredTexture = RenderTexture.GetTemporary( spoutRenderTexture.descriptor );
                        Graphics.Blit( spoutRenderTexture, mirroredTexture );
                        Graphics.Blit( mirroredTexture, spoutRenderTexture, ColorRepairMaterial );
                        RenderTexture.ReleaseTemporary( mirroredTexture );
                    }
                }
                else
                {
                    if (repairColor) {
                        ColorRepairMaterial.SetColor( "_Key", backgroundCamera.backgroundColor );
                        Graphics.Blit( src, spoutRenderTexture, ColorRepairMaterial );
                    } else {
                        Graphics.Blit(src, spoutRenderTexture);
                    }
                }

                // Turn Spout on if it's already off
                if (!spoutSender.isActiveAndEnabled)
                {
                    spoutSender.enabled = true;
                }
            }
            else
            {
                // Turn Spout off if it's on
                spoutSender.enabled = false;
            }
        
            Graphics.Blit(src, dest);
        }
    
        private void OnDestroy()
        {
            cleanup();
        }

        private bool appWantsToQuit() {
            cleanup();
            return true;
        }

        private void cleanup() {
            if ( spoutRenderTexture != null ) {
                // Only acts when a texture exists, so a second call after OnDestroy or quit does
                // nothing.
                on = false;
                spoutSender.enabled = false;
                Destroy(spoutRenderTexture);
                spoutRenderTexture = null;
            }
        }

        public void TurnOn(bool newOn)
        {
            if ( PlatformHelper.IsWindows ) {
                on = newOn;
    
                if (!on)
                {
                    spoutSender.enabled = false;
                }

                // Disabling the component stops Unity from calling OnRenderImage, so no frames are
                // copied while output is off.
                this.enabled = on;
            }
        }

        public void SetFlipped(bool newFlipped) {
            if ( PlatformHelper.IsWindows ) {
                this.flipped = newFlipped;
            }
        }
        public void SetName( string newSourceName )
        {
            // Null or empty names are ignored, and the previous Spout name stays.
            if ( PlatformHelper.IsWindows && newSourceName != null && newSourceName.Length >= 1 )
            {
                spoutSender.spoutName = newSourceName;
            }
        }

        public bool GetFlipped()
        {
            return flipped;
        }

        public bool GetOn()
        {
            return on;
        }
    }
}
