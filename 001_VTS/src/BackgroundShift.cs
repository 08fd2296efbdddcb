/*
 * Moves, rotates and scales a UI rect each frame to give the background a drifting parallax that
 * follows the head. SetActive, SetMovement and the blur setters store settings, and Update calls
 * updateBackgroundShift. That method mixes Perlin-noise drift with the model animator's last X/Y
 * effect input, smoothed by per-axis FadeFloats. It scales the result by Strength and writes
 * scale, position and rotation to the RectTransform cached in Start. Work is skipped while
 * Strength is zero, except for one frame after SetActive, so a strength of zero still resets the
 * transform once.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundShift : MonoBehaviour {

	[Range(0f, 1f)]
    public float Strength;
    public GameObject ShiftBaseObject;
    public Live2DModelAnimator ModelAnimator;
    public SuperBlurController BlurBackground;
    public SuperBlurController BlurForeground;
	private RectTransform ShiftBase;

    private FadeFloat xFade = new FadeFloat(1f, 0);
    private FadeFloat yFade = new FadeFloat(1f, 0);
    private FadeFloat volumeFade = new FadeFloat(0.21f, 0);

    /// <summary>
    /// If enabled, strength also affects zoom-in effect (basic movement zoom-in it does never is affected).
    /// True by default
    /// </summary>
    private bool strengthAffectsZoom = true;

    private float zoom;
    private float zoomInBasedOnMic;
    private float trackX;
    private float trackY;
    private float trackSmoothing;
    private float randomX;
    private float randomY;
    private float randomRotation;
    private float randomMovementSpeed;

    private float time;

    private bool updateNextFrame;

    private float seed1;
    private float seed2;
    private float seed3;
    private void Start(){
        // Random seeds in 0..100 offset each noise channel, so the drift starts at a different
        // point of the noise field on each run.
        seed1 = RandomHelper.RandomFloatInclusive(0f, 100f);
        seed2 = RandomHelper.RandomFloatInclusive(0f, 100f);
        seed3 = RandomHelper.RandomFloatInclusive(0f, 100f);
        time = seed1 + seed2 + seed3 / 2.5f;
        this.ShiftBase = this.ShiftBaseObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Forces one update even for a new strength of 0, which is how the transform is reset: with
    /// Strength 0, position and rotation become 0, and scale becomes 1 while strengthAffectsZoom is
    /// true.
    /// </summary>
    public void SetActive(float strengthToSet){
        this.Strength = strengthToSet;
        this.updateNextFrame = true;
    }

    public void SetStrengthAffectsZoom(bool newStrengthAffectsZoom){
        this.strengthAffectsZoom = newStrengthAffectsZoom;
    }

    /// <summary>
    /// Does nothing when no background blur controller is assigned; brightness defaults to 1.
    /// </summary>
    public void SetBlur_Back(float mix, float blur, float brightness=1f){
        if (this.BlurBackground != null){
            this.BlurBackground.Set(mix, blur, brightness);
        }
    }

    public void SetBlur_Front(float mix, float blur, float brightness=1f){
        if (this.BlurForeground != null){
            this.BlurForeground.Set(mix, blur, brightness);
        }
    }

    public void SetMovement(float newZoom, float newTrackX, float newTrackY, float newTrackSmoothing, float newRandomX, float newRandomY, float newRandomRotation, float newRandomMovmementSpeed, float newZoomInBasedOnMic){
        this.zoom = newZoom;
        this.trackX = newTrackX;
        this.trackY = newTrackY;
        this.trackSmoothing = newTrackSmoothing;
        this.randomX = newRandomX;
        this.randomY = newRandomY;
        this.randomRotation = newRandomRotation;
        this.randomMovementSpeed = newRandomMovmementSpeed;
        this.zoomInBasedOnMic = newZoomInBasedOnMic;
    }

    private void Update(){
        if (this.Strength > 0f || this.updateNextFrame == true){
            this.updateNextFrame = false;
            this.updateBackgroundShift();
        }
    }

    private void updateBackgroundShift(){

        float ranMovSpeed = this.randomMovementSpeed;

        // Bit modulated as faster in general
        if (ranMovSpeed > 0.5f){
            // Only the part above 0.5 is scaled by 1.3, so 0.9 becomes 0.5 + 0.4 * 1.3 = 1.02,
            // while 0.5 and below stay unchanged.
            float tooMuch = ranMovSpeed - 0.5f;
            ranMovSpeed = 0.5f + (tooMuch * 1.3f);
        }

        float dTime = Time.deltaTime;
        this.time += ranMovSpeed * dTime * 0.33f;

        // The three channels sample Perlin noise along the diagonal at different offsets and
        // seeds, so drift X, drift Y and rotation move independently.
        float perlinMoveSpeed = 10.01f + this.seed1 + this.time;
        float perlinX = 12.3f + this.seed2 + this.time;
        float perlinY = 33.81f + this.seed3 + this.time;

        float rndMoveX = MathExtensions.Clamp01(Mathf.PerlinNoise(perlinMoveSpeed, perlinMoveSpeed));
        float rndMoveY = MathExtensions.Clamp01(Mathf.PerlinNoise(perlinX       , perlinX       ));
        float rndRot   = MathExtensions.Clamp01(Mathf.PerlinNoise(perlinY       , perlinY       ));
        
        // Noise is centred on zero: X and Y span about ±1.9 times their setting, and rotation
        // spans ±1 times its setting.
        float rx =         (rndMoveX - 0.5f) * 3.8f * this.randomX       ;
        float ry =         (rndMoveY - 0.5f) * 3.8f * this.randomY       ;
        float rr =         (rndRot   - 0.5f) * 2f   * this.randomRotation;

        float trX = this.ModelAnimator.GetLastXEffectInput();
        float trY = this.ModelAnimator.GetLastYEffectInput();

        // Smoothing of 0..1 maps to a FadeFloat SmoothTime of 0.1..1.4, clamped outside that
        // range.
        this.xFade.SmoothTime = MathExtensions.MapAndClamp(this.trackSmoothing, 0f, 1f, 0.1f, 1.4f);
        this.yFade.SmoothTime = MathExtensions.MapAndClamp(this.trackSmoothing, 0f, 1f, 0.1f, 1.4f);
        this.xFade.Target = trX;
        this.yFade.Target = trY;
        this.xFade.Update();
        this.yFade.Update();

        trX = this.xFade.Value * this.trackX;
        trY = this.yFade.Value * this.trackY;

        // Tracking is subtracted so the background moves against the model; an input of 1 with
        // trackX 1 shifts rx by -0.1, which is -20 units at strength 1.
        rx -= trX / 10f;
        ry -= trY / 10f;

        rx *= this.Strength;
        ry *= this.Strength;
        rr *= this.Strength;

        float micSmooth = EffectControllerMonoBehaviour.MicVolumeSmooth;

        float volumeMod = 1f + (zoomInBasedOnMic * micSmooth * 1.6f);
        this.volumeFade.Target = volumeMod;
        this.volumeFade.Update();
        volumeMod = this.volumeFade.Value;

        // Mic volume multiplies only the added zoom. Zoom 1, strength 1 and volumeMod 1 give 1.5;
        // with zoomInBasedOnMic 1 and mic 0.5, the target volumeMod is 1.8, giving 1.9 once the
        // fade settles.
        float szm = 1f + (0.5f * this.zoom * (this.strengthAffectsZoom ? this.Strength : 1f)) * volumeMod;

        this.ShiftBase.localScale = new Vector3(szm, szm, 1f);
        // X is scaled by 200 and Y by 100, and rotation is flipped and scaled by 5, giving at most
        // about ±5 degrees at full strength with randomRotation 1.
        this.ShiftBase.anchoredPosition = new Vector2(rx * 200f, ry * 100f);
        this.ShiftBase.eulerAngles = new Vector3(0, 0, rr * 5f * -1f);
    }
}
