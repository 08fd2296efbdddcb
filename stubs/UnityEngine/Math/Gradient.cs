// Stand-in for the engine's Gradient, GradientColorKey, GradientAlphaKey and GradientMode (UnityEngine):
// colour and alpha keys evaluated by blending or stepping.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2,
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public partial class Gradient : IEquatable<Gradient>
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        private GradientMode m_Mode = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = (GradientColorKey[])(value ?? Array.Empty<GradientColorKey>()).Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = (GradientAlphaKey[])(value ?? Array.Empty<GradientAlphaKey>()).Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientMode mode
        {
            get => m_Mode;
            set => m_Mode = value;
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color result = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_ColorKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    result = m_ColorKeys[0].color;
                }
                else if (i == n)
                {
                    result = m_ColorKeys[n - 1].color;
                }
                else if (m_Mode == GradientMode.Fixed)
                {
                    result = m_ColorKeys[i].color;
                }
                else
                {
                    GradientColorKey a = m_ColorKeys[i - 1];
                    GradientColorKey b = m_ColorKeys[i];
                    result = Color.Lerp(a.color, b.color, Mathf.InverseLerp(a.time, b.time, time));
                }
            }
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = 0;
                while (i < m && m_AlphaKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    result.a = m_AlphaKeys[0].alpha;
                }
                else if (i == m)
                {
                    result.a = m_AlphaKeys[m - 1].alpha;
                }
                else if (m_Mode == GradientMode.Fixed)
                {
                    result.a = m_AlphaKeys[i].alpha;
                }
                else
                {
                    GradientAlphaKey a = m_AlphaKeys[i - 1];
                    GradientAlphaKey b = m_AlphaKeys[i];
                    result.a = Mathf.Lerp(a.alpha, b.alpha, Mathf.InverseLerp(a.time, b.time, time));
                }
            }
            else
            {
                result.a = 1f;
            }
            return result;
        }

        public bool Equals(Gradient other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return m_Mode == other.m_Mode && ((ReadOnlySpan<GradientColorKey>)m_ColorKeys).SequenceEqual(other.m_ColorKeys)
                && ((ReadOnlySpan<GradientAlphaKey>)m_AlphaKeys).SequenceEqual(other.m_AlphaKeys);
        }

        public override bool Equals(object o) => o is Gradient g && Equals(g);

        public override int GetHashCode() => m_Mode.GetHashCode() ^ m_ColorKeys.Length ^ (m_AlphaKeys.Length << 4);
    }
}
