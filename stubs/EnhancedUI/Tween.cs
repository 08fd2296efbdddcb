// Stand-in for EnhancedScroller's Tween helper and TweenType easing names (EnhancedUI.EnhancedScroller):
// TweenPosition steps a value from start to end over the given time in the frame loop, reporting
// each step (new value, change since the last step) and the end.
using System;
using System.Collections;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public enum TweenType
    {
        immediate,
        linear,
        easeInOutSine
    }

    [Serializable]
    public partial class Tween
    {
        public IEnumerator TweenPosition(TweenType tweenType, float time, float start, float end, Action<float, float> tweenUpdated, Action tweenCompleted)
        {
            float last = start;
            float elapsed = 0f;
            while (tweenType != TweenType.immediate && elapsed < time)
            {
                float t = elapsed / time;
                float value = Mathf.LerpUnclamped(start, end, Ease(tweenType, t));
                tweenUpdated?.Invoke(value, value - last);
                last = value;
                yield return null;
                elapsed += Time.unscaledDeltaTime;
            }
            tweenUpdated?.Invoke(end, end - last);
            tweenCompleted?.Invoke();
        }

        private static float Ease(TweenType tweenType, float t)
        {
            return tweenType == TweenType.easeInOutSine ? -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f) : t;
        }
    }
}
