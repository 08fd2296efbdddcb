/*
 * Animates two emote transforms together with rotation, scale and position effects driven by
 * animation curves. Initialize records their starting scale and positions, sets the curve wrap
 * modes and schedules each enabled effect by method name; each scheduled call raises an active
 * flag and stores a start time, and Update runs every active effect each frame. Spin and wave each
 * play one unit of animation time and then stop until their next repeat, while up-down keeps
 * running once started. Update does nothing until Initialize has run.
 */
using UnityEngine;

public class TwitchEmoteAnimation : MonoBehaviour
{
    /// <summary>
    /// Only the parity matters: it sets the up-down direction, so even and odd ids move in opposite
    /// directions.
    /// </summary>
    int id = -1;

    Vector3 baseScale = new Vector3(1, 1, 1);

    Vector3 initialPosition_A = new Vector3(0,0,0);
    Vector3 initialPosition_B = new Vector3(0,0,0);

    bool initialized = false;

    public void Initialize(int emoteID, float emoteInitDelay, bool doSpin, bool doWave, bool doUpDown)
    {

        id = emoteID;

        baseScale = EmoteObject_A.localScale;

        initialPosition_A = EmoteObject_A.localPosition;
        initialPosition_B = EmoteObject_B.localPosition;

        // set the animation curves to loop
        SpinCurve.preWrapMode = WrapMode.PingPong;
        SpinCurve.postWrapMode = WrapMode.PingPong;
        WaveCurve.preWrapMode = WrapMode.PingPong;
        WaveCurve.postWrapMode = WrapMode.PingPong;
        UpDownCurve.preWrapMode = WrapMode.Loop;
        UpDownCurve.postWrapMode = WrapMode.Loop;


        // Wave first fires 1.1 s after the delay and then every 3.2 s, spin first at 1.7 s and
        // then every 5.2 s; up-down starts once at 0.4 s and ignores the delay because it never
        // stops.
        if (doWave)
            InvokeRepeating("startAnimation_Wave", 1.1f + emoteInitDelay, 3.2f);
        if(doSpin)
            InvokeRepeating("startAnimation_Spin", 1.7f + emoteInitDelay, 5.2f);
        if (doUpDown)
            Invoke("startAnimation_UpDown", 0.4f);

        initialized = true;
    }




    public AnimationCurve SpinCurve;
    public AnimationCurve WaveCurve;
    public AnimationCurve UpDownCurve;

    bool active_Spin = false;
    bool active_Wave = false;
    bool active_UpDown = false;

    float animStartTime_Wave = 0f;
    float animStartTime_Spin = 0f;
    float animStartTime_UpDown = 0f;

    void startAnimation_Wave() { active_Wave = true; animStartTime_Wave = getAnimTime(); }
    void startAnimation_Spin() { active_Spin = true; animStartTime_Spin = getAnimTime(); }
    void startAnimation_UpDown() { active_UpDown = true; animStartTime_UpDown = getAnimTime(); }

    /// <summary>
    /// Scaling by 0.7 makes one unit of animation time last about 1.43 seconds.
    /// </summary>
    float getAnimTime()
    {
        return Time.time * 0.7f;
    }

    public Transform EmoteObject_A;
    public Transform EmoteObject_B;

    // Update is called once per frame
    void Update()
    {
        if (!initialized) return;

        if (active_UpDown)
            upDownAnimation();

        if (active_Spin)
            spinAnimation();

        if (active_Wave)
            waveAnimation();
    }

    void spinAnimation()
    {
        float currTime = getAnimTime();

        float elapsedTime = currTime - animStartTime_Spin;

        // Clamping to 1 makes the last frame land exactly on the curve's end value before the
        // effect stops.
        if (elapsedTime >= 1.0f)
        {
            elapsedTime = 1.0f;
            active_Spin = false;
        }

        // A curve value of 1 gives 720 degrees, two full turns about Z.
        float val = SpinCurve.Evaluate(elapsedTime) * 720.0f;

        Quaternion targetRot = Quaternion.Euler(0, 0, val);

        if (EmoteObject_A != null)
            EmoteObject_A.localRotation = targetRot;

        if (EmoteObject_B != null)
            EmoteObject_B.localRotation = targetRot;
    }

    void waveAnimation()
    {
        float currTime = getAnimTime();

        float elapsedTime = currTime - animStartTime_Wave;

        if (elapsedTime >= 1.0f)
        {
            elapsedTime = 1.0f;
            active_Wave = false;
        }

        float val = WaveCurve.Evaluate(elapsedTime);

        float mul = 4.7f;
        // Z is always reset to 1. Example: base 1 and curve 0.2 give 1 + 0.94 = 1.94.
        Vector3 targetScale = new Vector3(baseScale.x + (val * mul), baseScale.y + (val * mul), 1);

        if (EmoteObject_A != null)
            EmoteObject_A.localScale = targetScale;

        if (EmoteObject_B != null)
            EmoteObject_B.localScale = targetScale;
    }

    void upDownAnimation()
    {
        // Uses absolute time, not a start time, so all emotes share one looping phase apart from
        // the sign.
        float elapsedTime = getAnimTime();

        elapsedTime *= 1.2f;

        float idSign = (id % 2 == 0) ? -1 : 1;

        float val = UpDownCurve.Evaluate(elapsedTime) * idSign;

        float mul = 6.0f;

        float totalOffset = val * mul;

        // The offset follows each object's own rotated up axis, so bobbing tilts along with a
        // spin.
        Vector3 targetPosition_A = initialPosition_A + (EmoteObject_A.localRotation * (Vector3.up * totalOffset));
        Vector3 targetPosition_B = initialPosition_B + (EmoteObject_B.localRotation * (Vector3.up * totalOffset));

        if (EmoteObject_A != null)
            EmoteObject_A.localPosition = targetPosition_A;

        if (EmoteObject_B != null)
            EmoteObject_B.localPosition = targetPosition_B;
    }

    /// <summary>
    /// Changes the base position that up-down adds its offset to for B.
    /// </summary>
    public void UpdateInitialShadowPosition(Vector3 newInitialShadowPosition)
    {
        initialPosition_B = newInitialShadowPosition;
    }
}
