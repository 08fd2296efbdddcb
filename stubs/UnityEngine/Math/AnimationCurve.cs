// Stand-in for the engine's AnimationCurve (UnityEngine): keys evaluated as Hermite segments from their
// in/out tangents (weights are ignored), with pre/post wrap modes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public partial class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> m_Curve = new List<Keyframe>();
        private WrapMode m_PreInfinity = WrapMode.ClampForever;
        private WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve = new List<Keyframe>(value ?? Array.Empty<Keyframe>());
                m_Curve.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Curve.Count;

        public Keyframe this[int index] => m_Curve[index];

        public WrapMode preWrapMode
        {
            get => m_PreInfinity;
            set => m_PreInfinity = value;
        }

        public WrapMode postWrapMode
        {
            get => m_PostInfinity;
            set => m_PostInfinity = value;
        }

        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index >= 0)
            {
                SmoothTangents(index, 0f);
            }
            return index;
        }

        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < m_Curve.Count && m_Curve[index].time < key.time)
            {
                index++;
            }
            if (index < m_Curve.Count && m_Curve[index].time == key.time)
            {
                return -1;
            }
            m_Curve.Insert(index, key);
            return index;
        }

        public int MoveKey(int index, Keyframe key)
        {
            Keyframe old = m_Curve[index];
            m_Curve.RemoveAt(index);
            int newIndex = AddKey(key);
            if (newIndex < 0)
            {
                m_Curve.Insert(index, old);
                return index;
            }
            return newIndex;
        }

        public void RemoveKey(int index)
        {
            m_Curve.RemoveAt(index);
        }

        public void ClearKeys()
        {
            m_Curve.Clear();
        }

        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= m_Curve.Count || m_Curve.Count < 2)
            {
                return;
            }
            Keyframe key = m_Curve[index];
            float slopeIn = index > 0 ? Slope(m_Curve[index - 1], key) : Slope(key, m_Curve[index + 1]);
            float slopeOut = index < m_Curve.Count - 1 ? Slope(key, m_Curve[index + 1]) : slopeIn;
            float tangent = ((1f - weight) * slopeIn + (1f + weight) * slopeOut) * 0.5f;
            key.inTangent = tangent;
            key.outTangent = tangent;
            m_Curve[index] = key;
        }

        private static float Slope(Keyframe a, Keyframe b)
        {
            float dt = b.time - a.time;
            return dt != 0f ? (b.value - a.value) / dt : 0f;
        }

        public float Evaluate(float time)
        {
            int count = m_Curve.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = m_Curve[0];
            Keyframe last = m_Curve[count - 1];
            if (count == 1)
            {
                return first.value;
            }
            float span = last.time - first.time;
            if (time < first.time)
            {
                time = Wrap(time, first.time, span, m_PreInfinity);
                if (time <= first.time)
                {
                    return first.value;
                }
            }
            else if (time > last.time)
            {
                time = Wrap(time, first.time, span, m_PostInfinity);
                if (time >= last.time)
                {
                    return last.value;
                }
            }
            int i = 0;
            while (i < count - 2 && time >= m_Curve[i + 1].time)
            {
                i++;
            }
            return EvaluateSegment(m_Curve[i], m_Curve[i + 1], time);
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f)
            {
                return time;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return time;
            }
        }

        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f || time >= k1.time)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * m0 + h01 * k1.value + h11 * m1;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return Linear(timeStart, value, timeEnd, value);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (m_PreInfinity != other.m_PreInfinity || m_PostInfinity != other.m_PostInfinity || m_Curve.Count != other.m_Curve.Count)
            {
                return false;
            }
            for (int i = 0; i < m_Curve.Count; i++)
            {
                if (!m_Curve[i].Equals(other.m_Curve[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);

        public override int GetHashCode() => m_Curve.Count.GetHashCode() ^ m_PreInfinity.GetHashCode();
    }
}
