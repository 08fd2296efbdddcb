// Stand-in for the engine's AnimationClip, AnimationEvent and legacy Animation component (UnityEngine): clips keep
// the curves and events set on them and take their length from the curves' last keys.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public partial class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public float time { get; set; }
        public SendMessageOptions messageOptions { get; set; }
        public bool isFiredByAnimator { get { return false; } }
        public bool isFiredByLegacy { get { return false; } }
    }

    public partial class AnimationClip : Object
    {
        private readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();
        private readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();
        private float? fixedLength;

        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public Bounds localBounds { get; set; }
        public bool empty { get { return curves.Count == 0; } }
        public bool humanMotion { get { return false; } }
        public bool isLooping { get { return wrapMode == WrapMode.Loop; } }

        public float length
        {
            get
            {
                if (fixedLength.HasValue)
                {
                    return fixedLength.Value;
                }
                float max = 0f;
                foreach (var c in curves)
                {
                    if (c.curve != null && c.curve.length > 0)
                    {
                        max = Math.Max(max, c.curve[c.curve.length - 1].time);
                    }
                }
                return max;
            }
            internal set { fixedLength = value; }
        }

        public AnimationEvent[] events
        {
            get { return clipEvents.ToArray(); }
            set
            {
                clipEvents.Clear();
                if (value != null)
                {
                    clipEvents.AddRange(value);
                }
                clipEvents.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null)
            {
                curves.Add((relativePath, type, propertyName, curve));
            }
        }

        internal AnimationCurve GetCurve(string relativePath, Type type, string propertyName)
        {
            foreach (var c in curves)
            {
                if (c.path == relativePath && c.type == type && c.property == propertyName)
                {
                    return c.curve;
                }
            }
            return null;
        }

        public void ClearCurves()
        {
            curves.Clear();
        }

        public void AddEvent(AnimationEvent evt)
        {
            clipEvents.Add(evt);
            clipEvents.Sort((a, b) => a.time.CompareTo(b.time));
        }

        public void EnsureQuaternionContinuity()
        {
        }

        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public partial class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        public float speed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
    }

    public partial class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        private AnimationState playing;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public bool isPlaying { get { return playing != null; } }

        public AnimationState this[string name]
        {
            get { return states.TryGetValue(name, out AnimationState s) ? s : null; }
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states[newName] = new AnimationState { clip = clip, name = newName, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default };
        }

        public void RemoveClip(string clipName)
        {
            states.Remove(clipName);
        }

        public void RemoveClip(AnimationClip clip)
        {
            foreach (KeyValuePair<string, AnimationState> kv in new List<KeyValuePair<string, AnimationState>>(states))
            {
                if (kv.Value.clip == clip)
                {
                    states.Remove(kv.Key);
                }
            }
        }

        public AnimationClip GetClip(string name)
        {
            return states.TryGetValue(name, out AnimationState s) ? s.clip : null;
        }

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            if (!states.ContainsKey(clip.name))
            {
                AddClip(clip, clip.name);
            }
            return Play(clip.name);
        }

        public bool Play(PlayMode mode)
        {
            return Play();
        }

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            if (!states.TryGetValue(animation, out AnimationState s))
            {
                return false;
            }
            s.enabled = true;
            s.time = 0f;
            playing = s;
            return true;
        }

        public AnimationState CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            Play(animation, mode);
            return this[animation];
        }

        public void Stop()
        {
            if (playing != null)
            {
                playing.enabled = false;
            }
            playing = null;
        }

        public void Stop(string name)
        {
            if (playing != null && playing.name == name)
            {
                Stop();
            }
        }

        public void Rewind()
        {
            foreach (AnimationState s in states.Values)
            {
                s.time = 0f;
            }
        }

        public void Sample()
        {
        }

        public bool IsPlaying(string name)
        {
            return playing != null && playing.name == name;
        }

        public IEnumerator GetEnumerator()
        {
            return states.Values.GetEnumerator();
        }
    }

    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }
}
