/*
 * Mixes an idle animation and a one-shot animation into a model's parameter targets once per
 * frame. StepAnimationCurves takes the current parameter values and advances the idle step, then
 * the one-shot step, then part opacities. Each step samples curves at its timer and writes a
 * separate priority slot of each ModelParamState. StartIdleAnimation and StartNormalAnimation move
 * the current curves into "previous" maps and reset the timer, so for a short window the old and
 * new curves are blended. Animation events are matched against the timers and dispatched through
 * Handler_ModelAnimationEvent with a per-ID cooldown. During an active collab, large jumps of
 * idle-driven parameters are flagged for GetAndClearPendingWraps. InitializeForModel must run
 * before stepping, because the step methods use vtsModel without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.MotionFade;
using UnityEngine;

public class Live2DAnimationMixer : MonoBehaviour
{
    private VTubeStudioModel vtsModel;

    private Live2DAnimation currentIdleAnimation;
    private Live2DAnimation previousIdleAnimation;

    private Live2DAnimation previousAnimation;
    private Live2DAnimation currentAnimation;

    /// <summary>
    /// The idle timer's value at the moment of the last idle switch, so the outgoing curve keeps
    /// playing from where it was during the blend.
    /// </summary>
    private float previousIdleAnimationProgress;

    /// <summary>
    /// The one-shot timer's value when the last one-shot replaced it, used the same way for the
    /// one-shot blend.
    /// </summary>
    private float previousAnimationProgress;

    private const float IDLE_ANIM_CHANGE_SECONDS_COOLDOWN = 0.6f;

    private float animationLength = 0f;
    private float previousAnimationLength = 0f;

    private bool animationFadeOngoing = false;
    private bool animationStopsOnLastFrame = false;
    /// <summary>
    /// Ensures HoldAnimation is sent once per animation even though the end window is checked every
    /// frame.
    /// </summary>
    private bool hasSetHoldAnimation = false;  // Reset this after a new animation

    /// <summary>
    /// Starts huge so no fade window is open before the first animation, yet at half of MaxValue
    /// adding deltaTime can't overflow to infinity.
    /// </summary>
    private float idleAnimationTimer = float.MaxValue / 2f;
    private float animationTimer = float.MaxValue / 2f;

    private Dictionary<string, AnimationCurve> previousIdleAnimationCurves = new Dictionary<string, AnimationCurve>();
    private Dictionary<string, AnimationCurve> idleAnimationCurves = new Dictionary<string, AnimationCurve>();

    private Dictionary<string, AnimationCurve> previousAnimationCurves = new Dictionary<string, AnimationCurve>();
    private Dictionary<string, AnimationCurve> animationCurves = new Dictionary<string, AnimationCurve>();

    /// <summary>
    /// Replaced on every StepAnimationCurves call. Parameters without a curve fall back to these
    /// values.
    /// </summary>
    private Dictionary<CubismParameter, float> currentParameterValues;
    /// <summary>
    /// The last clamped idle value per parameter ID, the reference for jump detection. Only tracked
    /// parameters are stored.
    /// </summary>
    private Dictionary<string, float> previousValues = new Dictionary<string, float>();

    private float animationFadeTime = 2f; // This changes with each new animation

    // Prevent same animation event from triggering multiple times due to high frame rate (clock delta per frame)
    private List<int> recentEventsNormalAnim = new List<int>();
    /// <summary>
    /// IDs are added when an event fires and removed by a coroutine after a delay. Event checks,
    /// the coroutine and the Remove all happen in the player loop.
    /// </summary>
    private List<int> recentEventsIdleAnim = new List<int>();

    private CollabState collabState;
    private bool doIdleWrapTracking;
    /// <summary>
    /// One tracker per parameter that has a curve in the current idle animation. The map is rebuilt
    /// by StartIdleAnimation and emptied by the idle stop.
    /// </summary>
    private Dictionary<string, Live2DAnimationMixer.WrapParamTracker> pendingWraps =
        new Dictionary<string, Live2DAnimationMixer.WrapParamTracker>();
    /// <summary>
    /// Wrap state for one parameter. Pending stays set until GetAndClearPendingWraps reads and
    /// resets it.
    /// </summary>
    private class WrapParamTracker
    {
        public string ParamName;
        public WrapDirection Pending;
    }

    public void StepAnimationCurves(Dictionary<CubismParameter, float> currentParameterValues)
    {
        // Kept for the whole frame so both curve steps can fall back to it.
        this.currentParameterValues = currentParameterValues;

        // Order matters: the idle step also writes the default-priority slot, and the one-shot
        // step may stop the animation, after which its part curves are skipped.
        StepIdleAnimationCurves();
        StepNormalAnimationCurves();
        StepPartOpacityCurves(Live2DAnimationType.IdleAnimation);
        StepPartOpacityCurves(Live2DAnimationType.OneShotAnimation);
    }

    /// <summary>
    /// Part opacity curves are sampled with no fading; an idle animation's timer is wrapped into
    /// its loop length so its parts loop with it.
    /// </summary>
    private void StepPartOpacityCurves(Live2DAnimationType type)
    {
        CubismFadeMotionData data = null;
        float timer = -1f;

        if (type == Live2DAnimationType.IdleAnimation && currentIdleAnimation != null)
        {
            data = currentIdleAnimation.data;
            timer = idleAnimationTimer % currentIdleAnimation.clip.length;
        }
        else if (type == Live2DAnimationType.OneShotAnimation && currentAnimation != null)
        {
            data = currentAnimation.data;
            timer = animationTimer;
        }

        if (data == null) return;

        for (int i = 0; i < data.ParameterCurves.Length; i++)
        {
            if (data.IsPartOpacityCurve[i])
            {
                CubismPart part = null;
                // Part IDs with no matching part on the model are ignored.
                if (vtsModel.NamedParts.TryGetValue(data.ParameterIds[i], out part))
                {
                    float value = data.ParameterCurves[i].Evaluate(timer);
                    vtsModel.ParamStateController.cubismPartStates[part].targetValue = value;
                }
            }
        }
    }

    private void StepIdleAnimationCurves()
    {
        ProfileNVTX.Start("Live2DAnimationMixer_StepIdleAnimationCurves");

        // Never reset here; only StartIdleAnimation resets it. The fade check below depends on its
        // size.
        idleAnimationTimer += Time.deltaTime;  // Don't reset this. Needed for modifications.
        // Events are checked before sampling, using the loop-wrapped time inside
        // checkAnimationEvents.
        checkAnimationEvents(idleAnimationTimer, Live2DAnimationType.IdleAnimation);

        foreach (var param in vtsModel.Live2DModel.Parameters)
        {
            // Physics output parameters keep their current value as the default target; all others
            // use the model default.
            float physicsOutputParamValue = vtsModel.PhysicsOutputParameters.Contains(param) ? currentParameterValues[param] : param.DefaultValue;

            ModelParamState modelParamState = vtsModel.ParamStateController.ParamStateDictionary[param];
            modelParamState.Targets[ModelParamStateController.IntPrio.prio_0_default] = physicsOutputParamValue;

            AnimationCurve curve;
            bool paramIsAvailable = idleAnimationCurves.TryGetValue(param.Id, out curve);

            float value = 0f;
            
            if (paramIsAvailable && currentIdleAnimation != null)
            {
                // Loop animation
                float loopTimer = idleAnimationTimer % currentIdleAnimation.clip.length;
                value = curve.Evaluate(loopTimer);

                // Fade from previous animation to current animation
                if (idleAnimationTimer <= IDLE_ANIM_CHANGE_SECONDS_COOLDOWN && previousIdleAnimation != null)
                {
                    AnimationCurve previousCurve;
                    bool previousParamIsAvailable = previousIdleAnimationCurves.TryGetValue(param.Id, out previousCurve);

                    float previousCurveTime = (idleAnimationTimer + previousIdleAnimationProgress) % previousIdleAnimation.clip.length;
                    float previousValue = 0f;

                    if (previousParamIsAvailable)
                        previousValue = previousCurve.Evaluate(previousCurveTime);
                    else
                        previousValue = param.Value;
 
                    // Runs linearly from 0 to 1 over the window. At timer 0.3 the factor is 0.5,
                    // an even mix of new and old.
                    float fadeFactor = idleAnimationTimer / IDLE_ANIM_CHANGE_SECONDS_COOLDOWN;
                    value = value * fadeFactor + (1 - fadeFactor) * previousValue;
                }
            }

            // Parameters that the idle doesn't animate pass their current value through to the
            // idle slot.
            modelParamState.Targets[ModelParamStateController.IntPrio.prio_1_idle] = paramIsAvailable ? value : currentParameterValues[param];

            bool isIdleParam = (modelParamState.Priority == ParameterPriority.Idle);
            WrapParamTracker tracker;
            // Only during an active collab, only for parameters whose priority is Idle, and only
            // for tracked parameters.
            if (doIdleWrapTracking && collabState.IsActive() && isIdleParam && pendingWraps.TryGetValue(param.Id, out tracker))
            {
                float pendingWrapThreshold = 0.3f;
                float pMin = param.MinimumValue;
                float pMax = param.MaximumValue;

                // The jump threshold is 30% of the range. For a range of -30..30 that is 18, so a
                // frame-to-frame change from 25 to -20 (45) sets Pending to Either.
                float flex = Mathf.Abs(pMin - pMax) * pendingWrapThreshold;
                float prev;
                float newVal = MathExtensions.ClampBetween(value, pMin, pMax);

                if (previousValues.TryGetValue(param.Id, out prev) && Mathf.Abs(prev - newVal) > flex)
                {
                    tracker.Pending = WrapDirection.Either;
                }
                // Recorded every frame, so the comparison is always against the previous frame.
                previousValues[param.Id] = newVal;
            }
        }

        ProfileNVTX.Stop();
    }

    private void StepNormalAnimationCurves()
    {
        ProfileNVTX.Start("Live2DAnimationMixer_StepNormalAnimationCurves");

        if (currentAnimation == null)
        {
            ProfileNVTX.Stop();
            return;
        }

        // Advanced only while a one-shot exists. StartNormalAnimation resets it to zero.
        animationTimer += Time.deltaTime;

        // The end window opens fadeSpeed seconds before the end. Example: length 2.0 and fadeSpeed
        // 0.055 open it at 1.945 s.
        float animationEnds = animationLength - currentAnimation.fadeSpeed;
        if (animationTimer >= animationEnds)
        {
            if (animationStopsOnLastFrame)
            {
                if (hasSetHoldAnimation == false)
                {
                    // A hold animation keeps its last pose through the param state controller
                    // instead of being stopped.
                    vtsModel.ParamStateController.HoldAnimation(currentAnimation);
                    hasSetHoldAnimation = true;
                }
            }
            else
            {
                // Notifies every frame inside the end window that no one-shot is loaded.
                vtsModel.ParamStateController.NewAnimationLoaded(null, Live2DAnimationType.OneShotAnimation, null);
            }
        }

        // On the final frame the timer is pinned to the length and no event check runs on that
        // frame.
        bool endOfAnimation = animationTimer >= animationLength;
        if (endOfAnimation)
            animationTimer = animationLength;  // If animation stops on last frame, just stop timer at last frame
        else
            checkAnimationEvents(animationTimer, Live2DAnimationType.OneShotAnimation);  // Animation still ongoing

        // Get the animation curve value at current timer point and set parameter state model targets
        // Each animation has an animation curve for each parameter on this model
        foreach (var param in vtsModel.Live2DModel.Parameters)
        {
            AnimationCurve curve;
            bool paramIsAvailable = animationCurves.TryGetValue(param.Id, out curve);

            float value = 0f;

            if (paramIsAvailable && currentAnimation != null)
            {
                // While running, the timer is below the length, so the modulo leaves it unchanged.
                // After the end, the curve is sampled exactly at its last frame.
                float effectiveCurveTime = endOfAnimation ? animationLength : animationTimer % animationLength;
                value = curve.Evaluate(effectiveCurveTime); // No loop

                // Fade from previous animation to current animation
                animationFadeOngoing = animationTimer <= animationFadeTime;

                if (animationFadeOngoing && previousAnimation != null)
                {
                    AnimationCurve previousCurve;
                    bool previousParamIsAvailable = previousAnimationCurves.TryGetValue(param.Id, out previousCurve);

                    float previousValue = 0f;
                    if (previousParamIsAvailable)
                    {
                        // The outgoing curve continues from its saved progress, clamped to its
                        // length, without looping. Example: progress 1.2 and timer 0.1 sample it
                        // at 1.3.
                        float effectivePreviousCurveTime = animationTimer + previousAnimationProgress;
                        effectivePreviousCurveTime = Mathf.Clamp(effectivePreviousCurveTime, 0, previousAnimationLength);

                        previousValue = previousCurve.Evaluate(effectivePreviousCurveTime);

                        // With a fade time of 0.4 and timer 0.1, the factor is 0.25: 25% new, 75%
                        // old. Parameters the old animation lacked are not blended.
                        float fadeFactor = animationTimer / animationFadeTime;
                        value = value * fadeFactor + (1 - fadeFactor) * previousValue;
                    }
                }
            }

            ModelParamState state = vtsModel.ParamStateController.ParamStateDictionary[param];
            // The one-shot writes its own priority slot, separate from the idle and default slots.
            state.Targets[ModelParamStateController.IntPrio.prio_4_animation] = paramIsAvailable ? value : currentParameterValues[param];
        }

        // A non-holding one-shot is stopped after its last frame has been written.
        if (endOfAnimation && animationStopsOnLastFrame == false)
            StopAnimation(Live2DAnimationType.OneShotAnimation);

        ProfileNVTX.Stop();
    }

    public void StartNormalAnimation(Live2DAnimation newAnimation, bool newAnimationStopsOnLastFrame, float fadeOutAfterHotkey)
    {
        // Requests arriving during a crossfade are dropped, not queued.
        if (animationFadeOngoing)
            return;


        // Re-triggering the same holding animation while it holds toggles it off instead of
        // restarting it.
        if (newAnimation.Equals(currentAnimation) && animationStopsOnLastFrame == true && newAnimationStopsOnLastFrame == true)
        {
            StopAnimation(Live2DAnimationType.OneShotAnimation);
            hasSetHoldAnimation = false;
            return;
        }

        previousAnimationCurves.Clear();
        // The outgoing curves are copied before the live map is cleared, so the blend can still
        // sample them.
        previousAnimationCurves = new Dictionary<string, AnimationCurve>(animationCurves);
        animationCurves.Clear();

        for (int i = 0; i < newAnimation.data.ParameterIds.Length; i++)
        {
            AnimationCurve curve = newAnimation.data.ParameterCurves[i];
            string paramName = newAnimation.data.ParameterIds[i];

            // On a duplicate ID the first curve wins and the rest are logged and ignored.
            if (!animationCurves.ContainsKey(paramName))
            {
                animationCurves.Add(paramName, curve);
            }
            else
            {
                Debug.LogError($"Animation \"{newAnimation.name}\" has duplicate parameter: \"{paramName}\". The " +
                    $"animation will still play, but this parameter will be ignored. Please check your " +
                    $"Live2D animation file in the Live2D Cubism Editor and repair it if necessary.");
            }
        }

        // Saved before the reset so the outgoing curve continues from this point.
        previousAnimationProgress = animationTimer;
        animationTimer = 0f;
        previousAnimation = currentAnimation;
        currentAnimation = newAnimation;

        previousAnimationLength = animationLength;

        // A positive hotkey fade-out caps the play length. Example: cap 1.5 s on a 4 s clip gives
        // 1.5 s.
        if (fadeOutAfterHotkey > 0f)
            animationLength = Mathf.Min(fadeOutAfterHotkey, newAnimation.clip.length);
        else
            animationLength = newAnimation.clip.length;

        // The fade is limited to just under half the length. Example: length 1.0 limits it to
        // 0.49, so a fadeSpeed of 0.055 stays 0.055.
        float upperFadeTimeClamp = (animationLength / 2f) - 0.01f;  // -10ms to prevent divide by zero in animation fade out lerp
        float lowerFadeTimeClamp = 0.001f;
        animationFadeTime = MathExtensions.ClampBetween(newAnimation.fadeSpeed, lowerFadeTimeClamp, upperFadeTimeClamp);

        // The hold flag is reset here so a new holding animation sends HoldAnimation again.
        animationStopsOnLastFrame = newAnimationStopsOnLastFrame;
        hasSetHoldAnimation = false;
        vtsModel.ParamStateController.NewAnimationLoaded(newAnimation, Live2DAnimationType.OneShotAnimation, previousAnimation);
    }

    public void StopAnimation(Live2DAnimationType type)
    {
        if (type == Live2DAnimationType.IdleAnimation)
        {
            // The idle curve map is kept. Only the current animation and wrap tracking are
            // cleared.
            currentIdleAnimation = null;
            pendingWraps.Clear();
            previousValues.Clear();
        }
        else if (type == Live2DAnimationType.OneShotAnimation)
        {
            // Clearing previousAnimation too means a later one-shot starts without blending from
            // this one.
            currentAnimation = null;
            previousAnimation = null;
            animationFadeOngoing = false;
        }

        vtsModel.ParamStateController.NewAnimationLoaded(null, type, null);
        // The expression mixer is told on either stop, if one exists.
        vtsModel.ExpressionMixer?.AnimationFinished();
    }

    public void StartIdleAnimation(Live2DAnimation newIdleAnimation)
    {
        // Wrap state belongs to the old idle's parameters and is rebuilt below.
        pendingWraps.Clear();
        previousValues.Clear();

        previousIdleAnimationCurves.Clear();
        previousIdleAnimationCurves = new Dictionary<string, AnimationCurve>(idleAnimationCurves);
        idleAnimationCurves.Clear();

        for (int i = 0; i < newIdleAnimation.data.ParameterIds.Length; i++)
        {
            AnimationCurve curve = newIdleAnimation.data.ParameterCurves[i];
            string paramName = newIdleAnimation.data.ParameterIds[i];

            // A duplicate parameter ID is skipped so the first curve wins, as on the one-shot
            // path.
            if (idleAnimationCurves.ContainsKey(paramName)) continue;
            idleAnimationCurves.Add(paramName, curve);

            WrapParamTracker paramTracker = new WrapParamTracker();
            paramTracker.ParamName = paramName;
            paramTracker.Pending = WrapDirection.None;
            pendingWraps.Add(paramName, paramTracker);
        }

        // Unlike one-shots, an idle switch is never refused. The old idle blends out over the next
        // 0.6 s.
        previousIdleAnimationProgress = idleAnimationTimer;
        idleAnimationTimer = 0f;

        previousIdleAnimation = currentIdleAnimation;
        currentIdleAnimation = newIdleAnimation;
        vtsModel.ParamStateController.NewAnimationLoaded(newIdleAnimation, Live2DAnimationType.IdleAnimation, null);
    }

    public void InitializeForModel(VTubeStudioModel loadedModel)
    {
        // Only animation references and flags are reset. Timers and curve maps keep their old
        // contents.
        vtsModel = loadedModel;

        currentIdleAnimation = null;
        currentAnimation = null;
        previousAnimation = null;
        previousIdleAnimation = null;

        hasSetHoldAnimation = false;
        animationFadeOngoing = false;

        // Collab state is fetched only on platforms that support Steam. Elsewhere, wrap tracking
        // stays off.
        if (PlatformHelper.SupportsSteam)
        {
            collabState = SingletonMonoBehaviour<CollabState>.Instance();
            doIdleWrapTracking = collabState != null;
        }
    }

    /// <summary>
    /// Reuses the caller's dictionary when one is given. Each returned direction is reset to None,
    /// so a jump is reported once.
    /// </summary>
    public void GetAndClearPendingWraps(ref Dictionary<string, WrapDirection> wraps)
    {
        if (wraps == null) wraps = new Dictionary<string, WrapDirection>();
        else wraps.Clear();

        foreach (var t in pendingWraps.Values)
        {
            wraps.Add(t.ParamName, t.Pending);
            t.Pending = WrapDirection.None;
        }
    }

    private void checkAnimationEvents(float timer, Live2DAnimationType type)
    {
        // Events fire only on desktop, only when someone subscribes, not in the first 5 s of play
        // time, and only with a model loaded.
        if (PlatformHelper.IsDesktop == false || Handler_ModelAnimationEvent.HasActiveSubscribers() == false
            || Time.time < 5f || vtsModel == null)
        {
            return;
        }

        List<int> eventsTriggered = null;
        Live2DAnimation anim = null;

        bool idle = false;

        if (type == Live2DAnimationType.OneShotAnimation)
        {
            if (currentAnimation == null || currentAnimation.events == null)
                return;

            eventsTriggered = recentEventsNormalAnim;
            anim = currentAnimation;
        }
        else if (type == Live2DAnimationType.IdleAnimation)
        {
            if (currentIdleAnimation == null || currentIdleAnimation.events == null)
                return;

            eventsTriggered = recentEventsIdleAnim;
            anim = currentIdleAnimation;

            idle = true;
            // Idle time wraps by the JSON duration here, while the curves wrap by the clip length.
            timer = timer % anim.length;
        }

        // An event fires when the timer is within 0.1 s of its time, so a window 0.2 s wide is
        // matched on many frames.
        float animationEventPastThreshold = 0.1f;
        // The ID stays blocked for 0.24 s, longer than the 0.2 s window, so each pass fires the
        // event once. At 60 fps about 12 frames fall inside the window.
        float animationEventRemoveFromTrackerDelay = 0.24f;

        foreach (var e in anim.events)
        {
            float deltaTime = Mathf.Abs(timer - e.EventTime);
            if (deltaTime <= animationEventPastThreshold)
            {
                int eventID = e.EventID;
                if (eventsTriggered.Contains(eventID) == false)
                {
                    eventsTriggered.Add(eventID);
                    // The coroutine runs on this component, so the ID is released after the delay
                    // even if another event fires meanwhile.
                    StartCoroutine(removeAnimEventIDCooldown(eventID, animationEventRemoveFromTrackerDelay, eventsTriggered));

                    // The idle flag tells the handler whether the event came from the idle or the
                    // one-shot animation.
                    SingletonMonoBehaviour<Handler_ModelAnimationEvent>.Instance().Trigger(e, vtsModel, idle);
                }
            }
        }
    }

    private IEnumerator removeAnimEventIDCooldown(int animID, float delayTime, List<int> recentEventList)
    {
        yield return new WaitForSeconds(delayTime);
        // Releases the ID so the event can fire again on a later pass, such as the idle's next
        // loop.
        recentEventList.Remove(animID);
    }
}
