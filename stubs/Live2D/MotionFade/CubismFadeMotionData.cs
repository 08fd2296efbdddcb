// Stand-in for the Live2D Cubism SDK's CubismFadeMotionData (Live2D.Cubism.Framework.MotionFade): a motion's
// parameter and part-opacity curves with their fade times.
using System.Collections.Generic;
using Live2D.Cubism.Framework.Json;
using UnityEngine;

namespace Live2D.Cubism.Framework.MotionFade
{
    public partial class CubismFadeMotionData : ScriptableObject
    {
        public string MotionName;

        public float FadeInTime;

        public float FadeOutTime;

        public float MotionLength;

        public string[] ParameterIds = new string[0];

        public AnimationCurve[] ParameterCurves = new AnimationCurve[0];

        public bool[] IsPartOpacityCurve = new bool[0];

        public float[] ParameterFadeInTimes = new float[0];

        public float[] ParameterFadeOutTimes = new float[0];

        public static CubismFadeMotionData CreateInstance(CubismMotion3Json motion3Json, string motionName, float motionLength, bool shouldImportAsOriginalWorkflow = false, bool isCallFormModelJson = false)
        {
            CubismFadeMotionData data = CreateInstance<CubismFadeMotionData>();
            data.MotionName = motionName;
            data.MotionLength = motionLength;
            data.FadeInTime = motion3Json.Meta.FadeInTime < 0f ? 1f : motion3Json.Meta.FadeInTime;
            data.FadeOutTime = motion3Json.Meta.FadeOutTime < 0f ? 1f : motion3Json.Meta.FadeOutTime;

            List<CubismMotion3Json.SerializableCurve> curves = new List<CubismMotion3Json.SerializableCurve>();
            foreach (CubismMotion3Json.SerializableCurve curve in motion3Json.Curves)
            {
                if (curve.Target == "Parameter" || curve.Target == "PartOpacity")
                {
                    curves.Add(curve);
                }
            }

            data.ParameterIds = curves.ConvertAll(c => c.Id).ToArray();
            data.ParameterCurves = curves.ConvertAll(c => CubismMotion3Json.ToAnimationCurve(c.Segments)).ToArray();
            data.IsPartOpacityCurve = curves.ConvertAll(c => c.Target == "PartOpacity").ToArray();
            data.ParameterFadeInTimes = curves.ConvertAll(c => c.FadeInTime < 0f ? data.FadeInTime : c.FadeInTime).ToArray();
            data.ParameterFadeOutTimes = curves.ConvertAll(c => c.FadeOutTime < 0f ? data.FadeOutTime : c.FadeOutTime).ToArray();
            return data;
        }
    }
}
