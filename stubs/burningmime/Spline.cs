// Stand-in for burningmime.curves' Spline as the program uses it: a chain of Bezier segments over x, sampled by a
// 0..1 position along the chain or at an x position.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace burningmime.curves
{
    public partial class Spline
    {
        private readonly List<CubicBezier> curves;

        public Spline(CubicBezier[] curves, int samplesPerCurve, float maxTimestamp)
        {
            this.curves = new List<CubicBezier>(curves ?? new CubicBezier[0]);
        }

        public ReadOnlyCollection<CubicBezier> Curves
        {
            get { return curves.AsReadOnly(); }
        }

        public Vector2 Sample(float u)
        {
            if (curves.Count == 0)
            {
                return Vector2.zero;
            }

            float position = Mathf.Clamp01(u) * curves.Count;
            int index = Mathf.Min((int)position, curves.Count - 1);
            return curves[index].Sample(position - index);
        }

        public float SampleAtXPosition(float x)
        {
            if (curves.Count == 0)
            {
                return 0f;
            }

            int index = curves.FindIndex(c => x <= c.p3.x);
            CubicBezier curve = curves[index < 0 ? curves.Count - 1 : index];

            float low = 0f;
            float high = 1f;
            for (int i = 0; i < 24; i++)
            {
                float mid = (low + high) * 0.5f;
                if (curve.Sample(mid).x < x)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }

            return curve.Sample((low + high) * 0.5f).y;
        }

        public float GetCurveMinimumX()
        {
            return curves.Count == 0 ? 0f : curves[0].p0.x;
        }

        public float GetCurveMaximumX()
        {
            return curves.Count == 0 ? 0f : curves[curves.Count - 1].p3.x;
        }

        public float GetCurveMinimumY()
        {
            return curves.Count == 0 ? 0f : Mathf.Min(curves.ConvertAll(c => Mathf.Min(c.p0.y, c.p3.y)).ToArray());
        }

        public float GetCurveMaximumY()
        {
            return curves.Count == 0 ? 0f : Mathf.Max(curves.ConvertAll(c => Mathf.Max(c.p0.y, c.p3.y)).ToArray());
        }

        public List<Vector2> GetAllCurveEndpoints()
        {
            List<Vector2> endpoints = curves.ConvertAll(c => c.p0);
            if (curves.Count > 0)
            {
                endpoints.Add(curves[curves.Count - 1].p3);
            }

            return endpoints;
        }
    }
}
