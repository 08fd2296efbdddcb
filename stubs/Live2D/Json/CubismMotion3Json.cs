// Stand-in for the Live2D Cubism SDK's CubismMotion3Json (Live2D.Cubism.Framework.Json): a .motion3.json animation
// whose curve segments (linear, bezier, stepped, inverse stepped) become animation curves that evaluate for real.
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace Live2D.Cubism.Framework.Json
{
    [Serializable]
    public sealed partial class CubismMotion3Json
    {
        public static float OffsetGranularity = 0.01f;

        private const int BezierSamples = 8;

        public int Version;

        public SerializableMeta Meta = new SerializableMeta();

        public SerializableCurve[] Curves = new SerializableCurve[0];

        public SerializableUserData[] UserData = new SerializableUserData[0];

        public static CubismMotion3Json LoadFrom(string motion3Json)
        {
            if (string.IsNullOrEmpty(motion3Json))
            {
                return null;
            }

            CubismMotion3Json json = JsonConvert.DeserializeObject<CubismMotion3Json>(motion3Json);
            json.Meta ??= new SerializableMeta();
            json.Curves ??= new SerializableCurve[0];
            json.UserData ??= new SerializableUserData[0];
            return json;
        }

        public AnimationClip ToAnimationClip(bool shouldImportAsOriginalWorkflow = false, bool shouldClearAnimationCurves = false, bool isCallFormModelJson = false)
        {
            AnimationClip clip = new AnimationClip { frameRate = Meta.Fps > 0f ? Meta.Fps : 30f, legacy = true };
            foreach (SerializableCurve curve in Curves)
            {
                clip.SetCurve("Parameters/" + curve.Id, typeof(CubismParameter), "Value", ToAnimationCurve(curve.Segments));
            }

            return clip;
        }

        public static AnimationCurve ToAnimationCurve(float[] segments)
        {
            List<Keyframe> keys = new List<Keyframe>();
            if (segments == null || segments.Length < 2)
            {
                return new AnimationCurve();
            }

            Vector2 last = new Vector2(segments[0], segments[1]);
            keys.Add(new Keyframe(last.x, last.y));
            for (int i = 2; i < segments.Length;)
            {
                int type = (int)segments[i];
                if (type == 1 && i + 6 < segments.Length)
                {
                    Vector2 p1 = new Vector2(segments[i + 1], segments[i + 2]);
                    Vector2 p2 = new Vector2(segments[i + 3], segments[i + 4]);
                    Vector2 p3 = new Vector2(segments[i + 5], segments[i + 6]);
                    for (int s = 1; s <= BezierSamples; s++)
                    {
                        float t = s / (float)BezierSamples;
                        float u = 1f - t;
                        AddLinear(keys, u * u * u * last + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
                    }

                    last = p3;
                    i += 7;
                    continue;
                }

                if (i + 2 >= segments.Length)
                {
                    break;
                }

                Vector2 point = new Vector2(segments[i + 1], segments[i + 2]);
                if (type == 2)
                {
                    AddLinear(keys, new Vector2(Mathf.Max(point.x - OffsetGranularity, last.x), last.y));
                }
                else if (type == 3)
                {
                    AddLinear(keys, new Vector2(Mathf.Min(last.x + OffsetGranularity, point.x), point.y));
                }

                AddLinear(keys, point);
                last = point;
                i += 3;
            }

            return new AnimationCurve(keys.ToArray());
        }

        private static void AddLinear(List<Keyframe> keys, Vector2 point)
        {
            Keyframe previous = keys[keys.Count - 1];
            if (point.x <= previous.time)
            {
                previous.value = point.y;
                keys[keys.Count - 1] = previous;
                return;
            }

            float slope = (point.y - previous.value) / (point.x - previous.time);
            previous.outTangent = slope;
            keys[keys.Count - 1] = previous;
            keys.Add(new Keyframe(point.x, point.y, slope, 0f));
        }

        [Serializable]
        public class SerializableMeta
        {
            public float Duration;

            public float Fps;

            public bool Loop;

            public bool AreBeziersRestricted;

            public int CurveCount;

            public int TotalSegmentCount;

            public int TotalPointCount;

            public int UserDataCount;

            public int TotalUserDataSize;

            public float FadeInTime = -1f;

            public float FadeOutTime = -1f;
        }

        [Serializable]
        public class SerializableCurve
        {
            public string Target;

            public string Id;

            public float FadeInTime = -1f;

            public float FadeOutTime = -1f;

            public float[] Segments = new float[0];
        }

        [Serializable]
        public class SerializableUserData
        {
            public float Time;

            public string Value;
        }
    }
}
