// Stand-in for EnhancedScroller's Tween helper and its easing names (EnhancedUI.EnhancedScroller), named
// by callers as EnhancedScroller.Tween, Tween and TweenType: TweenPosition steps a value from start to
// end over the given time in the frame loop, reporting each step (new value, change since the last
// step) and the end.
using System;
using System.Collections;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public partial class EnhancedScroller
    {
        [Serializable]
        public partial class Tween
        {
            public enum TweenType
            {
                immediate,
                linear,
                easeInOutSine
            }

            public IEnumerator TweenPosition(TweenType tweenType, float time, float start, float end, Action<float, float> tweenUpdated, Action tweenCompleted)
            {
                float last = start;
                float elapsed = 0f;
                while (tweenType != TweenType.immediate && elapsed < time)
                {
                    float t = elapsed / time;
                    float value = Mathf.LerpUnclamped(start, end, tweenType == TweenType.easeInOutSine ? -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f) : t);
                    tweenUpdated?.Invoke(value, value - last);
                    last = value;
                    yield return null;
                    elapsed += Time.unscaledDeltaTime;
                }
                tweenUpdated?.Invoke(end, end - last);
                tweenCompleted?.Invoke();
            }
        }
    }

    [Serializable]
    public partial class Tween : EnhancedScroller.Tween
    {
    }

    public static class TweenType
    {
        public const EnhancedScroller.Tween.TweenType immediate = EnhancedScroller.Tween.TweenType.immediate;
        public const EnhancedScroller.Tween.TweenType linear = EnhancedScroller.Tween.TweenType.linear;
        public const EnhancedScroller.Tween.TweenType easeInOutSine = EnhancedScroller.Tween.TweenType.easeInOutSine;
    }
}
