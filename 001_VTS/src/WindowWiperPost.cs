/*
 * Lets the user wipe the fogged window by holding the right mouse button. While the wiper is on,
 * holding the button, and for 3 seconds after release, spawns a brush sprite at the pointer every
 * frame. A canvas camera renders these sprites into a 512×512 render texture, which
 * RainyWindowEffect receives as its wipe mask. Each sprite's alpha is its remaining lifetime,
 * counted down per frame unless lifetime is infinite. At zero the sprite is destroyed and removed.
 * Above 701 sprites the earliest unforced one is made to fade. RainyWindowEffect sets lifetime,
 * brush size and on state.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindowWiperPost : MonoBehaviour
{
    private class FadingSprite
    {
        public GameObject sprite;
        public SpriteRenderer renderer;
        public float lifetime;
        /// <summary>
        /// Set when the brush cap is exceeded, so this sprite fades even under infinite lifetime.
        /// </summary>
        public bool forceFadeOut = false;
    }

    public const int TIME_FOR_WINDOW_WIPE_AFTER_CLICK = 3;

    private const int defaultWiperCanvasWidth = 512;
    private const int defaultWiperCanvasHeight = 512;
    private RenderTexture canvasTexture;


    public float angleRange = 10;

    public GameObject brushContainer;

    public Camera sceneCamera;
    public Camera canvasCam;

    public RainyWindowEffect FogWindowEffect;

    public float brushSize = 0.05f;
    public GameObject cursorPaint;
    private List<FadingSprite> sprites = new List<FadingSprite>();

    const int MAX_BRUSH_COUNT = 701;
    /// <summary>
    /// A value of -1 means no wipe is in progress; spawning needs a positive value.
    /// </summary>
    private float wipeTime = -1;

    void Update()
    {
        if (wipeTime > 0)
        {
            wipeTime -= Time.deltaTime;
        }

        if (wiperIsOn)
        {
            // Holding the button resets the timer every frame, so spawning continues for 3 seconds
            // after release.
            if (Input.GetMouseButton(1))
            {
                wipeTime = TIME_FOR_WINDOW_WIPE_AFTER_CLICK;
            }

            if (wipeTime > 0)
            {
                spawnAtMousePosition();
            }
        }
        
        if (sprites != null && sprites.Count > 0)
        {
            // The list is walked backwards so RemoveAt never skips the next element.
            for (int i = sprites.Count - 1; i >= 0; i--)
            {
                FadingSprite currentSprite = sprites[i];

                    if (!infiniteLifetime || (infiniteLifetime && currentSprite.forceFadeOut))
                    {
                    // Alpha becomes the remaining lifetime. With lifetime 8, the alpha value drops
                    // below 1 only in roughly the last second.
                    currentSprite.lifetime -= 0.999f * Time.deltaTime;
                    }

                bool removeSprite = false;
                if (currentSprite.lifetime <= 0)
                {
                    currentSprite.lifetime = 0f;
                    Destroy(currentSprite.sprite);
                    removeSprite = true;
                }
                else
                {
                    Color c = currentSprite.renderer.color;
                    c.a = currentSprite.lifetime;

                    currentSprite.renderer.color = c;
                }

                if (removeSprite)
                {
                    sprites.RemoveAt(i);
                }
            }
        }
    }

    void spawnAtMousePosition()
    {
        makeSureTextureIsCreated();


        Color color = Color.red;
        Vector3 mousePos = sceneCamera.ScreenToViewportPoint(Input.mousePosition);
        // The viewport position (0–1) is shifted by the canvas camera's orthographic size.
        // Example: a centred pointer at (0.5, 0.5) with size 0.5 lands at local (0, 0).
        mousePos.x -= canvasCam.orthographicSize;
        mousePos.y -= canvasCam.orthographicSize;
        mousePos.z = 1;

        GameObject sprite = Instantiate(cursorPaint);

        SpriteRenderer spriteRenderer = sprite.GetComponent<SpriteRenderer>();

        spriteRenderer.color = color;


        // transparency
        color.a = 0.17f;

        sprite.transform.parent = brushContainer.transform;
        sprite.transform.localPosition = mousePos;
        float finalBrushSizeBig = brushSize * RandomHelper.RandomFloatInclusive(1.01f, 1.11f);
        // Dividing x by the scene aspect offsets the horizontal stretch of a wide screen over the
        // square canvas. Example: aspect 16/9 shrinks x to 0.5625 of y.
        sprite.transform.localScale = new Vector3(finalBrushSizeBig / sceneCamera.aspect, finalBrushSizeBig, 1);
        sprite.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-angleRange, angleRange));

        FadingSprite fadingSprite = new FadingSprite();
        fadingSprite.lifetime = lifetime;
        fadingSprite.sprite = sprite;
        fadingSprite.renderer = spriteRenderer;
        sprites.Add(fadingSprite);

        // Only the first unforced sprite is forced per spawn, starting from the list front, which
        // holds the earliest spawns. Example: the 702nd sprite forces one fade from alpha 1.
        if (sprites.Count > MAX_BRUSH_COUNT)
        {
            foreach (FadingSprite s in sprites)
            {
                if (!s.forceFadeOut)
                {
                    s.forceFadeOut = true;
                    s.lifetime = 1;
                    break;
                }
            }
        }


    }



    private void makeSureTextureIsCreated()
    {
        if (canvasTexture == null)
        {
            // The texture is created once. The canvas camera renders into it and the effect reads
            // the same texture.
            canvasTexture = new RenderTexture(defaultWiperCanvasWidth, defaultWiperCanvasHeight, 24, RenderTextureFormat.ARGB32, 0);
            canvasCam.targetTexture = canvasTexture;
            FogWindowEffect.SetWipeTexture(canvasTexture);
        }
    }

    public void SetOn(bool newOn)
    {
        wiperIsOn = newOn;

        // The camera is only switched when the state actually changes.
        if (wiperIsOn != canvasCam.enabled)
        {
            makeSureTextureIsCreated();


            canvasCam.enabled = wiperIsOn;
        }
    }

    private void turnCamOffDelayed()
    {
        if (canvasCam.enabled)
        {
            canvasCam.enabled = false;
        }
    }

    /// <summary>
    /// Static, so every wiper instance shares one on state.
    /// </summary>
    static bool wiperIsOn = false;

    public float lifetime = 8;
    public bool infiniteLifetime = false;

    public void SetLifetime(float newLifetime, bool newLifetimeInfinite)
    {
        lifetime = newLifetime;
        infiniteLifetime = newLifetimeInfinite;
    }

    public void SetBrushSize(float newBrushSize)
    {
        brushSize = newBrushSize;
    }
}
