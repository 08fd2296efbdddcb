/*
 * Renders the model through a dedicated camera into an offscreen texture that matches the screen
 * size, and exposes that texture through the static ModelRenderTexture field for other code.
 * Activity is switched statically through Active_Backlight, and Update then creates or rebuilds
 * the texture and turns the camera on or off to match. SetScreenshotOverride swaps in a texture
 * with a screenshot's aspect ratio and renders once at once. The static methods depend on the
 * instance stored in Awake. While the texture is valid, OnRenderImage can pass the frame through
 * ColorRepairMaterial.
 */
using UnityEngine;
using Klak.Spout;

public class ModelRenderPass : MonoBehaviour
{
    public Camera ModelRenderCamera;
    public SpoutSender spoutSender;
    public RenderTexture ModelRender;
    public Material ColorRepairMaterial;
    /// <summary>
    /// Static mirror of ModelRender for readers without an instance reference; it is nulled or
    /// reassigned every time ModelRender is replaced.
    /// </summary>
    public static RenderTexture ModelRenderTexture;
    [SerializeField] private bool repairColor;
    private const string LOG_TAG = "[ModelRenderPass]";
    private static ModelRenderPass instance;
    private static bool active;
    /// <summary>
    /// True only after an active Update has made sure a screen-sized texture exists and the camera
    /// is enabled; every inactive Update resets it.
    /// </summary>
    private static bool textureValid;
    private static bool active_AfterEffectsBacklight;

    /// <summary>
    /// Takes effect on the next Update, which creates the texture and enables the camera, so
    /// TextureValid stays false until then.
    /// </summary>
    public static void Active_Backlight(bool newActive)
    {
        active_AfterEffectsBacklight = newActive;
        updateActiveState();
    }

    private static void updateActiveState()
    {
        active = active_AfterEffectsBacklight;
    }

    void Awake()
    {
        instance = this;
        active = false;
        ModelRender = null;
        ModelRenderTexture = null;
        // Works on a copy, so the properties the color-repair blit uses never touch the shared
        // material asset.
        ColorRepairMaterial = new Material(ColorRepairMaterial);
    }

    void Update()
    {
        // When inactive, the camera is disabled so it stops rendering, but the existing texture is
        // kept for reuse.
        if (!active)
        {
            textureValid = false;
            if (ModelRenderCamera.enabled)
            {
                ModelRenderCamera.enabled = false;
            }
            return;
        }

        //if render texture missing or resolution mismatch, recreate it
        if (ModelRender == null || ModelRender.width != Screen.width || ModelRender.height != Screen.height)
        {
            if (ModelRender == null)
            {
                Debug.Log(LOG_TAG + " Creating texture for model grab pass at resolution "
                    + Screen.width + "x" + Screen.height + ". Will be recreated when window resolution changes.");
            }
            if (ModelRender != null)
            {
                // The old texture is destroyed before its replacement is made, and the static
                // mirror is cleared so no reader holds the destroyed object.
                Destroy(ModelRender);
                ModelRender = null;
                ModelRenderTexture = null;
            }
            RenderTextureDescriptor descriptor = new RenderTextureDescriptor(
                Screen.width, Screen.height, RenderTextureFormat.ARGB32, 24);
            ModelRender = new RenderTexture(descriptor);
            ModelRenderTexture = ModelRender;
            ModelRenderCamera.targetTexture = ModelRender;
        }

        if (!ModelRenderCamera.enabled)
        {
            ModelRenderCamera.enabled = true;
        }
        textureValid = true;
    }

    /// <summary>
    /// Keeps the screen height and derives the width from the requested aspect. Example: a 400x300
    /// request on a screen 1000 pixels tall gives aspect 1.333, so the width is ceil(1333.3) =
    /// 1334. The next Update rebuilds a screen-sized texture if the widths differ.
    /// </summary>
    public static void SetScreenshotOverride(int width, int height)
    {
        if (instance == null || !active)
        {
            return;
        }
        if (instance.ModelRender != null)
        {
            // The camera is detached before the immediate destroy so it never targets a destroyed
            // texture.
            instance.ModelRenderCamera.targetTexture = null;
            DestroyImmediate(instance.ModelRender);
        }

        float aspect = (float)width / (float)height; ;
        int desiredWidth = Mathf.CeilToInt((float)Screen.height * aspect);
        int desiredHeight = Screen.height;

        RenderTextureDescriptor descriptor = new RenderTextureDescriptor(
                desiredWidth, desiredHeight, RenderTextureFormat.ARGB32, 24);
        instance.ModelRender = new RenderTexture(descriptor);

        ModelRenderTexture = instance.ModelRender;
        instance.ModelRenderCamera.targetTexture = instance.ModelRender;
        // Rendering right away fills the new texture within this call instead of waiting for the
        // next frame.
        instance.ModelRenderCamera.Render();
    }

    public static bool TextureValid()
    {
        return active && textureValid && ModelRenderTexture != null;
    }

    /// <summary>
    /// The color-repair material is used only while the model texture is valid; otherwise the frame
    /// is copied unchanged.
    /// </summary>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (repairColor && TextureValid())
        {
            Graphics.Blit(source, destination, ColorRepairMaterial);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }
}
