/*
 * Animates the drawables of a loaded Live2D model with four effects: explode and wiggle rotations,
 * a pulse scale and a liquify position offset. UpdateModel fills the drawable list and sets
 * modelLoaded, and LateUpdate does nothing until then. The SetOn_ methods store a clamped strength
 * and an on flag and start a fade. runAnimations then eases each amount_ value toward 0 while its
 * effect is on and toward 1 while it is off, writes the transforms, and ends each fade once its
 * target is reached.
 */
using EditorCools;
using Live2D.Cubism.Core;
using System.Collections.Generic;
using UnityEngine;

public class Live2DExplode : MonoBehaviour
{
    VTubeStudioModel vtsModel;

    /// <summary>
    /// Each amount_ value is an inverse weight: 1 means the effect is faded out and 0 means it is
    /// fully applied.
    /// </summary>
    [Range(0f, 1f)] public float amount_Explode = 1f;
    [Range(0f, 1f)] public float amount_Wiggle = 1f;
    [Range(0f, 1f)] public float amount_Pulse = 1f;
    [Range(0f, 1f)] public float amount_Divide = 1f;
    /// <summary>
    /// These are static, so every instance shares them; LateUpdate resets them to identity before
    /// each animation pass.
    /// </summary>
    static Quaternion target_Explode = Quaternion.identity;
    static Quaternion target_Wiggle = Quaternion.identity;
    List<CubismDrawable> drawablesInModel = new List<CubismDrawable>();
    public bool modelLoaded;

    /// <summary>
    /// Inspector test hooks that act only when PlatformHelper.PlayingAndInEditor returns true.
    /// </summary>
    [Button]
    void testSet_Explode_On()
    {
        if (PlatformHelper.PlayingAndInEditor()) SetOn_Explode(1, true);
    }

    [Button]
    void testSet_Explode_Off()
    {
        if (PlatformHelper.PlayingAndInEditor()) SetOn_Explode(0, false);
    }

    [Button]
    void testSet_Wiggle_On()
    {
        if (PlatformHelper.PlayingAndInEditor()) SetOn_Wiggle(1);
    }

    [Button]
    void testSet_Wiggle_Off()
    {
        if (PlatformHelper.PlayingAndInEditor()) SetOn_Wiggle(0);
    }

    public bool on_Explode;
    public bool fadingActive_Explode;
    float fadeVelocity_Explode;
    [Range(0f, 1f)] public float str_Explode;

    public bool on_Wiggle;
    public bool fadingActive_Wiggle;
    float fadeVelocity_Wiggle;
    [Range(0f, 1f)] public float str_Wiggle;

    public bool on_Pulse;
    public bool fadingActive_Pulse;
    float fadeVelocity_Pulse;
    [Range(0f, 1f)] public float str_Pulse;

    public bool on_Liquify;
    public bool fadingActive_Liquify;
    float fadeVelocity_Divide;
    [Range(0f, 1f)] public float str_Liquify;

    /// <summary>
    /// Static latch: once any instance has an effect switched on, it stays true for all instances.
    /// </summary>
    static bool wasOnForFirstTime = false;

    /// <summary>
    /// Explode takes its on state as an explicit argument; the other setters derive it from
    /// strength &gt; 0.
    /// </summary>
    public void SetOn_Explode(float newOn, bool onState)
    {
        str_Explode = newOn.Clamp01();
        on_Explode = onState;
        fadingActive_Explode = true;
    }

    public void SetOn_Wiggle(float newOn)
    {
        str_Wiggle = newOn.Clamp01();
        on_Wiggle = str_Wiggle > 0;
        fadingActive_Wiggle = true;
    }

    public void SetOn_Pulse(float newOn)
    {
        str_Pulse = newOn.Clamp01();
        on_Pulse = str_Pulse > 0;
        fadingActive_Pulse = true;
    }

    public void SetOn_Liquify(float newOn)
    {
        str_Liquify = newOn.Clamp01();
        on_Liquify = str_Liquify > 0;
        fadingActive_Liquify = true;
    }

    void LateUpdate()
    {
        // Once every effect is off and no fade is active, runAnimations stops being called and the
        // transforms keep their last values.
        if (!modelLoaded || !PlatformHelper.IsDesktop) return;

        if (fadingActive_Wiggle || on_Wiggle || fadingActive_Explode || on_Explode || fadingActive_Pulse || on_Pulse || fadingActive_Liquify || on_Liquify)
        {
            if (drawablesInModel != null || drawablesInModel.Count > 0)
            {
                if (!wasOnForFirstTime)
                {
                    if (on_Wiggle || on_Explode || on_Pulse || on_Liquify) wasOnForFirstTime = true;
                }

                if (wasOnForFirstTime)
                {
                    target_Explode = Quaternion.identity;
                    target_Wiggle = Quaternion.identity;
                    runAnimations();
                }
            }
        }
    }

    void runAnimations()
    {
        //Update fading

        if (fadingActive_Explode) amount_Explode = Mathf.SmoothDamp(amount_Explode, on_Explode == true ? 0 : 1, ref fadeVelocity_Explode, 0.62f).Clamp01();
        if (fadingActive_Wiggle) amount_Wiggle = Mathf.SmoothDamp(amount_Wiggle, on_Wiggle == true ? 0 : 1, ref fadeVelocity_Wiggle, 0.62f).Clamp01();
        if (fadingActive_Pulse) amount_Pulse = Mathf.SmoothDamp(amount_Pulse, on_Pulse == true ? 0 : 1, ref fadeVelocity_Pulse, 0.62f).Clamp01();
        if (fadingActive_Liquify) amount_Divide = Mathf.SmoothDamp(amount_Divide, on_Liquify == true ? 0 : 1, ref fadeVelocity_Divide, 0.62f).Clamp01();

        // sinT maps Time.time's sine into the range [0,1].
        float sinT = (Mathf.Sin(Time.time) + 1) / 2;
        int totalDrawables = drawablesInModel.Count;
        int numberOfColumns = 20;
        int numberOfRows = 20;
        int i = 0;

        Quaternion anim_Explode;
        Quaternion anim_Wiggle;

        foreach (var d in drawablesInModel)
        {
            i++;

            // Drawables later in the list get a larger angle. For example, i=10 of 20 with
            // sinT=0.5 gives (0.5*20*0.5+0.15)*str_Explode = 5.15*str_Explode.
            var razzDazzle = ((i * (1f / totalDrawables)) * numberOfColumns * sinT + 0.15f) * str_Explode;
            anim_Explode = Quaternion.Lerp(MathExtensions.EulerToQuaternion(new Vector3(razzDazzle, razzDazzle, razzDazzle)), Quaternion.identity, sinT - 0.15f);
            // The offset is multiplied onto the drawable's current rotation, so each frame builds
            // on the rotation written in the previous frame.
            target_Explode = d.transform.localRotation;
            target_Explode *= anim_Explode;
            // Raising amount to the fifth power makes the fade nonlinear. An amount of 0.5 blends
            // only about 3% toward identity.
            target_Explode = Quaternion.Lerp(target_Explode, Quaternion.identity, Mathf.Pow(amount_Explode, 5));


            // sinT_Row stays within [0.25,0.75], and adding i*0.5 to the time puts each drawable
            // at a different phase.
            var sinT_Row = (Mathf.Sin(Time.time + i * 0.5f) + 2) / 4;
            var row = i * (1f / totalDrawables) * numberOfRows;
            var razzFrazz = 5000 * row * sinT_Row + 0.15f;
            anim_Wiggle = Quaternion.Lerp(MathExtensions.EulerToQuaternion(new Vector3(razzFrazz, razzFrazz, razzFrazz)), Quaternion.identity, sinT_Row - 0.15f);

            var t = MathExtensions.MapAndClamp(str_Wiggle, 0, 1, 1, 0.97f);
            // When amount_Wiggle is 1, t becomes 1 and the wiggle target lerps fully back to
            // identity.
            t = Mathf.Lerp(t, 1, amount_Wiggle);
            target_Wiggle = d.transform.localRotation;
            target_Wiggle *= anim_Wiggle;
            target_Wiggle = Quaternion.Lerp(target_Wiggle, Quaternion.identity, t);


            float w1 = 1 - amount_Explode;
            float w2 = 1 - amount_Wiggle;

            float total = w1 + w2;
            // The normalized weights only choose the branch below; the blended case uses w1 and w2
            // directly. For example, amount_Explode=0.25 and amount_Wiggle=1 give w1=0.75 and
            // w2=0, so the explode-only branch runs.
            float weight_Explode = total == 0 ? 0.0f : w1 / total;
            float weight_Wiggle = total == 0 ? 0.0f : w2 / total;

            bool explodeOff = weight_Explode == 0.0f;
            bool wiggleOff = weight_Wiggle == 0.0f;
            if (explodeOff && wiggleOff)
            {
                d.transform.localRotation = Quaternion.identity;
            }
            else if (explodeOff)
            {
                d.transform.localRotation = target_Wiggle;
            }
            else if (wiggleOff)
            {
                d.transform.localRotation = target_Explode;
            }
            else
            {
                // Each part is scaled toward identity by its own weight, and the two parts are
                // composed by quaternion multiplication.
                Quaternion part_Explode = Quaternion.Lerp(Quaternion.identity, target_Explode, w1);
                Quaternion part_Wiggle = Quaternion.Lerp(Quaternion.identity, target_Wiggle, w2);
                Quaternion combined = part_Explode * part_Wiggle;
                d.transform.localRotation = combined;
            }


        }

        //Pulse animation
        i = 0;
        // pulseAmt sets how much the pulse phase shifts along the drawable list.
        float pulseAmt = 3;
        foreach (var d in drawablesInModel)
        {
            Transform tr = d.transform;
            
            i++;
            float row = i * (1f / totalDrawables);
            float sinT_Row = Mathf.Sin(row * pulseAmt + Time.time * 5.5f);

            Vector3 scale = Vector3.one;
            // At full str_Pulse the x and y scale swings between 0.98 and 1.02. z is reset to 1,
            // and amount_Pulse does not enter this calculation.
            float mod = Mathf.Lerp(1, 1 - (0.02f * sinT_Row), str_Pulse);
            scale.x = mod;
            scale.y = mod;
            tr.localScale = scale;

            // spinnah is a unit vector: it is up rotated by an angle that oscillates between -360
            // and 360 degrees and differs per drawable.
            Vector2 spinnah = rotateVector2(Vector2.up, (Mathf.Sin(Time.time * 2.8f + row * 120) * 360));
            Vector3 pos = tr.localPosition;
            float divStr = 0.0027f;
            // The x and y position are overwritten rather than offset, with z kept. At full
            // strength each drawable sits 0.0027 units from its local origin.
            pos.x = str_Liquify * spinnah.x * divStr;
            pos.y = str_Liquify * spinnah.y * divStr;
            tr.localPosition = pos;
        }

        //Clean up fading
        if (fadingActive_Explode)
        {
            // When a fade reaches its target, the amount is snapped to exactly 0 or 1 and the fade
            // flag is cleared. This lets LateUpdate stop calling runAnimations once every effect
            // is also off.
            if ((on_Explode && amount_Explode.FloatEquals(0)) || (!on_Explode && amount_Explode.FloatEquals(1)))
            {
                amount_Explode = on_Explode ? 0 : 1;
                fadingActive_Explode = false;
            }
        }

        if (fadingActive_Wiggle)
        {
            if ((on_Wiggle && amount_Wiggle.FloatEquals(0)) || (!on_Wiggle && amount_Wiggle.FloatEquals(1)))
            {
                amount_Wiggle = on_Wiggle ? 0 : 1;
                fadingActive_Wiggle = false;
            }
        }

        if (fadingActive_Pulse)
        {
            if ((on_Pulse && amount_Pulse.FloatEquals(0)) || (!on_Pulse && amount_Pulse.FloatEquals(1)))
            {
                amount_Pulse = on_Pulse ? 0 : 1;
                fadingActive_Pulse = false;
            }
        }

        if (fadingActive_Liquify)
        {
            if ((on_Liquify && amount_Divide.FloatEquals(0)) || (!on_Liquify && amount_Divide.FloatEquals(1)))
            {
                amount_Divide = on_Liquify ? 0 : 1;
                fadingActive_Liquify = false;
            }
        }
    }

    private void Awake()
    {
        // Only explode and wiggle are reset here; the pulse and liquify fields keep their
        // serialized values.
        on_Explode = false;
        amount_Explode = 1;

        on_Wiggle = false;
        amount_Wiggle = 1;

        modelLoaded = false;
    }

    public void UpdateModel(VTubeStudioModel newModel)
    {
        vtsModel = newModel;
        // modelLoaded is false while the list is rebuilt, and it ends true only when a model was
        // given.
        modelLoaded = false;
        drawablesInModel.Clear();
        if (vtsModel != null)
        {
            foreach (var d in vtsModel.Live2DModel.Drawables)
            {
                drawablesInModel.Add(d);
            }
        }
        modelLoaded = vtsModel != null;
    }

    public void ModelUnloaded()
    {
        // Passing null clears the drawable list and leaves modelLoaded false, which halts
        // LateUpdate.
        UpdateModel(null);
    }

    Vector2 rotateVector2(Vector2 vec, float angle)
    {
        // The input vector's length is discarded, so the result always has unit length. For
        // example, up rotated by 90 gives about (-1,0).
        float currentAngle = Mathf.Atan2(vec.y, vec.x) + (angle * Mathf.Deg2Rad);
        return new Vector2(Mathf.Cos(currentAngle), Mathf.Sin(currentAngle));
    }
}
