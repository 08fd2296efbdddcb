/*
 * Keeps a screen-sized copy of the rendered frame, and optionally a blurred copy, available to
 * other code through static texture references. Active_Backlight sets the grab and blur flags, and
 * these enable or disable the component. While it is enabled, Update recreates both textures
 * whenever the screen size no longer matches them. OnRenderImage then copies each frame into them
 * before passing the frame on unchanged. TextureValid reports whether the textures are ready to
 * read.
 */
using UnityEngine;
using UnityEngine.Rendering;

// This class handles creating/releasing textures and the blur setup //
public class BackgroundGrabber : MonoBehaviour
{
    //Debug
    const string LOG_TAG = "[BackgroundGrabber]";

    public SuperBlur.SuperBlurCustom BlurController;
    /// <summary>
    /// The static copies below point at the same textures as these instance fields, so code without
    /// the instance can still read them.
    /// </summary>
    public RenderTexture BackgroundRender;
    public RenderTexture BackgroundRender_Blurred;
    public static RenderTexture BackgroundRender_Static;
    public static RenderTexture BackgroundRender_Blurred_Static;

    static bool active = false;
    static bool doBlur = false;

    static bool doGrab_Backlight = false;
    static bool doBlur_Backlight = false;

    static BackgroundGrabber _instance;


    public static void Active_Backlight(bool doBaseBackgroundGrab, bool doBackgroundBlur) {
        doGrab_Backlight = doBaseBackgroundGrab;
        doBlur_Backlight = doBackgroundBlur;

        updateActiveState();
    }

    static void updateActiveState() {
        doBlur = doBlur_Backlight;
        // A blur request alone is enough to turn grabbing on.
        active = doBlur || doGrab_Backlight;

        // Disabling the component stops Unity from calling Update and OnRenderImage.
        _instance.enabled = active;
    }

    static bool texturesValid = false;

    private void Awake() {
        _instance = this;
        BlurController.InitBlur();

        active = false;
        BackgroundRender = null;
		BackgroundRender_Static = null;
		BackgroundRender_Blurred = null;
		BackgroundRender_Blurred_Static = null;
        updateActiveState();
    }

    private void Update() {
        if (!active) {
            texturesValid = false;
            return;
        }

        // Example: a resize from 1920x1080 to 1280x720 destroys both textures and creates new
        // 1280x720 ones, and the static references are updated along with them.
        if (BackgroundRender == null || BackgroundRender.width != Screen.width || BackgroundRender.height != Screen.height) {
            if (BackgroundRender == null) {
                Debug.Log($"{LOG_TAG} Creating texture for background grab pass at resolution {Screen.width}x{Screen.height}. " +
                    $"Will be recreated when window resolution changes.");
            }
            if (BackgroundRender != null) {
                Destroy(BackgroundRender);
                BackgroundRender = null;
                BackgroundRender_Static = null;
            }
            if (BackgroundRender_Blurred != null) {
                Destroy(BackgroundRender_Blurred);
                BackgroundRender_Blurred = null;
                BackgroundRender_Blurred_Static = null;
            }

            // Both textures share this descriptor: 8-bit ARGB at screen size with a 24-bit depth
            // buffer.
            RenderTextureDescriptor newRenderDescriptor = new RenderTextureDescriptor(Screen.width, Screen.height, RenderTextureFormat.ARGB32, 24);
            BackgroundRender = new RenderTexture(newRenderDescriptor);
            BackgroundRender_Static = BackgroundRender;

            BackgroundRender_Blurred = new RenderTexture(newRenderDescriptor);
            BackgroundRender_Blurred_Static = BackgroundRender_Blurred;
        }

        // Set only after both textures exist at the current size, and OnRenderImage checks it
        // before blitting into them.
        texturesValid = true;
    }
    public static bool TextureValid() {
        return active && texturesValid && BackgroundRender_Static != null;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (texturesValid && active) {
            Graphics.Blit(source, BackgroundRender);
            if (doBlur) {
                // The blur reads the original source frame, not the unblurred copy made above.
                BlurController.BlurThisSourceToDestination(source, BackgroundRender_Blurred);
            }
        }

        // The frame reaches the destination unchanged whether or not it was grabbed.
        Graphics.Blit(source, destination);
    }
}
