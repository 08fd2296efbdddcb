/*
 * Builds a playable animation record from a parsed motion3 JSON, its clip and its fade data, and
 * turns the motion's user-data entries into timed events. The constructor filters and normalizes
 * those entries, sorts them by time, then frames them with a built-in start event at zero and an
 * end event at the motion length. Each event gets an ID from one static counter, so IDs differ
 * across every animation built in the process. Live2DAnimationEvent is the serializable record for
 * one such event, with its kind derived from the start and end flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Framework.MotionFade;
using UnityEngine;

public class Live2DAnimation
{
    /// <summary>
    /// Shared by all instances and only ever incremented, so the start, end and custom events of
    /// different animations never reuse an ID.
    /// </summary>
    private static int animationEventIDCounter = 0;
    private const int MAX_CUSTOM_EVENT_DATA_CHARS = 256;

    private const string LOG_TAG = "[Live2DAnimation]";
    private bool logAnimationDetails = false;

    public const string ANIM_START_EVENT = "Anim_Start";
    public const string ANIM_END_EVENT = "Anim_End";

    public string name;
    public float fadeSpeed = 0.055f;
    public float length;
    public CubismMotion3Json motionJson;
    public AnimationClip clip;
    public CubismFadeMotionData data;
    public List<Live2DAnimationEvent> events;

    public Live2DAnimation(string name, CubismMotion3Json motionJson, AnimationClip clip, CubismFadeMotionData data, bool logCustomEvents)
    {
        this.name = name;
        this.motionJson = motionJson;
        this.clip = clip;
        this.data = data;

        // The event time window below is bounded by this duration from the JSON meta, not by the
        // clip length.
        length = motionJson.Meta.Duration;

        if (logAnimationDetails)
            Debug.Log($"{LOG_TAG} Loaded animation \"{name}\" with length {length} seconds.");

        events = new List<Live2DAnimationEvent>();

        // Read custom events (if any are available)
        if (motionJson != null && motionJson.UserData != null && motionJson.UserData.Length > 0)
        {
            foreach (var customEvent in motionJson.UserData)
            {
                // Blank user-data values are skipped and produce no event.
                if (customEvent.Value == null || StringHelper.IsNullOrEmptyOrWhitespace(customEvent.Value))
                    continue;

                // Over-long data is rejected with an error rather than truncated.
                if (customEvent.Value.Length > MAX_CUSTOM_EVENT_DATA_CHARS)
                {
                    Debug.LogError($"{LOG_TAG} Tried to add custom animation event for animation \"{name}\" but custom data was " +
                        $"too long. Maximum is {MAX_CUSTOM_EVENT_DATA_CHARS} characters, data was {customEvent.Value.Length} characters.");
                    continue;
                }

                // The time must lie within the motion, and near-zero lengths accept no custom
                // events. With length 2.0, an entry at 2.5 or -0.1 is dropped and one at 1.0 is
                // kept.
                if (customEvent.Time >= 0f && customEvent.Time <= length && length > 0.0001f)
                {
                    // Trimmed before and after newline replacement so that edges exposed by the
                    // replacement are stripped too.
                    string eventData = customEvent.Value.Trim().ReplaceNewlinesWithSingleSpace().Trim();
                    float time = Mathf.Clamp(customEvent.Time, 0f, length);
                    string anim = name.Trim();

                    // Data equal to either built-in marker, in any letter case, is dropped so a
                    // custom event can't pose as the start or end event.
                    if (!StringHelper.IsNullOrEmptyOrWhitespace(anim) && anim.Length >= 1 &&
                        !eventData.Equals(Live2DAnimation.ANIM_START_EVENT, StringComparison.InvariantCultureIgnoreCase) &&
                        !eventData.Equals(Live2DAnimation.ANIM_END_EVENT, StringComparison.InvariantCultureIgnoreCase))
                    {
                        events.Add(new Live2DAnimationEvent(animationEventIDCounter++, eventData, time, length, false, false, anim));

                        if (logCustomEvents)
                            Debug.Log($"{LOG_TAG} Added custom animation event at time {time} seconds with data \"{eventData}\".");
                    }
                }
            }
        }

        // OrderBy is a stable sort, so entries with equal times keep their user-data order.
        events = events.OrderBy(customEvent => customEvent.EventTime).ToList(); // Order events chronologically
        // The start and end markers are added after sorting, so the final order is always start,
        // customs by time, end.
        events.Insert(0, new Live2DAnimationEvent(animationEventIDCounter++, ANIM_START_EVENT, 0f, length, true, false, name.Trim()));
        events.Add(new Live2DAnimationEvent(animationEventIDCounter++, ANIM_END_EVENT, length, length, false, true, name.Trim()));

        if (logAnimationDetails)
        {
            Debug.Log($"{LOG_TAG} Added default animation event at time {0} seconds " +
                $"(animation start event) with data \"{ANIM_START_EVENT}\".");

            Debug.Log($"{LOG_TAG} Added default animation event at time {length} seconds " +
                $"(animation end event) with data \"{ANIM_END_EVENT}\".");
        }
    }
}

/// <summary>
/// One timed event of an animation. The fields are serialized so the event can be handed on as data
/// when it is triggered.
/// </summary>
[Serializable]
public class Live2DAnimationEvent
{
    [SerializeField] public Live2DAnimationEventType EventType;
    [SerializeField] public int EventID;
    [SerializeField] public string EventData;
    [SerializeField] public float EventTime;
    [SerializeField] public float AnimationLength;
    [SerializeField] public bool IsStartEvent;
    [SerializeField] public bool IsEndEvent;
    [SerializeField] public string AnimationName;

    public Live2DAnimationEvent(int ID, string value, float time, float length, bool isStart, bool isEnd, string animName)
    {
        this.EventID = ID;
        this.EventData = value;
        this.EventTime = time;
        this.AnimationLength = length;
        this.IsStartEvent = isStart;
        this.IsEndEvent = isEnd;
        this.AnimationName = animName;

        // Start takes precedence if both flags are set. Neither flag means a custom user-data
        // event.
        if (isStart)
            EventType = Live2DAnimationEventType.Start;
        else if (isEnd)
            EventType = Live2DAnimationEventType.End;
        else
            EventType = Live2DAnimationEventType.Custom;
    }

    public enum Live2DAnimationEventType { Start, End, Custom };
}
