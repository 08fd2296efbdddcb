/*
 * Moves a UI bullet along its own up axis each frame, after Initialize has set its type, angle,
 * size, speed and wave value. Each type has its own speed factor, and some types also grow or
 * wiggle along a sine. The bullet fades in, slows toward a floor speed, and destroys its object
 * once it is no longer visible from UICamera.
 */
using UnityEngine;
using UnityEngine.UI;

public class Bullet : MonoBehaviour
{
    public Camera UICamera;

    private BulletType bulletType;
    private float startAngle;
    private float baseSpeed;
    private float baseSize;
    private int waveCounter;

    public Texture2D[] bulletTextures;
    public CanvasGroup BulletOpacityGroup;

    RectTransform t;

    // Local frame counter to reduce number of scene visibility checks
    private int frameCounter = 0;

    void Update()
    {
        frameCounter++;

        int speedFactor = 50;

        // "SpaceInvaders" bullet type
        if (bulletType == BulletType.TypeA)
        {
            baseSize += Time.deltaTime * 1.2f;
            speedFactor = 50;
        }
        // "LOL" bullet type
        else if (bulletType == BulletType.TypeB)
        {
            speedFactor = 50;
        }
        // "KSP" bullet type
        else if (bulletType == BulletType.TypeKSP)
        {
            speedFactor = 26;
        }

        // Distance per frame is deltaTime × factor × baseSpeed; at 0.02 s, factor 50 and speed 10
        // that is 10 units.
        float finalMove = Time.deltaTime * speedFactor * baseSpeed;
        t.Translate(new Vector3(0, finalMove, 0), Space.Self);

        if (bulletType == BulletType.TypeA)
        {
            // slight wiggle
            float wiggle = 1.0f;

            // waveCounter shifts the sine phase so bullets from different waves wiggle out of
            // step; the angle is added to the rotation each frame, not set.
            wiggle = Mathf.Sin(waveCounter + (Time.time * 4.5f)) * 1.1f;

            t.Rotate(new Vector3(0, 0, wiggle));
        }

        if (bulletType == BulletType.TypeKSP)
        {
            // slight wiggle
            float wiggle = 1.0f;

            wiggle = Mathf.Sin(waveCounter + (Time.time * 3.5f)) * 2.6f;

            t.Rotate(new Vector3(0, 0, wiggle));
        }

        // Alpha rises by 2.6 per second and stops at the last step that would not pass 1.
        if (BulletOpacityGroup.alpha + (Time.deltaTime * 2.6f) <= 1.0f)
        {
            BulletOpacityGroup.alpha += Time.deltaTime * 2.6f;
        }

        // Speed drops by 0.5 per second but stays between 1.5 and 100.
        baseSpeed = Mathf.Clamp(baseSpeed - Time.deltaTime/2.0f, 1.5f, 100.0f);
        this.transform.localScale = Vector3.one * baseSize;

        // Only check visibility occasionally (every 4 frames)
        if (frameCounter % 4 == 0)
        {
            if (!t.IsVisibleFrom(UICamera))
            {
                GameObject.Destroy(t.gameObject);
            }
        }
    }

    public void Initialize(BulletType type, float angle, float size, float speed, int wave)
    {
        this.baseSize = size;

        this.waveCounter = wave;
        this.bulletType = type;

        baseSpeed = speed;
        startAngle = angle;

        this.transform.localRotation = Quaternion.Euler(0, 0, startAngle);
        BulletOpacityGroup.alpha = 0;

        // t is first assigned here, so Update relies on Initialize having run.
        t = this.GetComponent<RectTransform>();

        (gameObject.GetComponent<RawImage>()).texture = (Texture2D)bulletTextures[(int)type];

        this.gameObject.SetActive(true);
    }
}
