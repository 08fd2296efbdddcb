// Stand-in for burningmime.curves' CurveFit: fits Bezier segments to points. The points are first thinned
// (Ramer-Douglas-Peucker with maxError as tolerance); each remaining span becomes one straight Bezier segment.
using System.Collections.Generic;
using UnityEngine;

namespace burningmime.curves
{
    public static partial class CurveFit
    {
        public static CubicBezier[] Fit(List<Vector2> points, float maxError)
        {
            if (points == null || points.Count < 2)
            {
                return new CubicBezier[0];
            }

            List<int> kept = new List<int> { 0 };
            Simplify(points, 0, points.Count - 1, maxError, kept);
            kept.Add(points.Count - 1);

            CubicBezier[] curves = new CubicBezier[kept.Count - 1];
            for (int i = 0; i < curves.Length; i++)
            {
                Vector2 a = points[kept[i]];
                Vector2 b = points[kept[i + 1]];
                curves[i] = new CubicBezier(a, a + (b - a) / 3f, a + 2f * (b - a) / 3f, b);
            }

            return curves;
        }

        private static void Simplify(List<Vector2> points, int first, int last, float tolerance, List<int> kept)
        {
            float maxDistance = 0f;
            int index = -1;
            Vector2 a = points[first];
            Vector2 b = points[last];
            for (int i = first + 1; i < last; i++)
            {
                Vector2 p = points[i];
                float t = Mathf.Approximately(b.x, a.x) ? 0f : (p.x - a.x) / (b.x - a.x);
                float distance = Mathf.Abs(p.y - Mathf.Lerp(a.y, b.y, t));
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    index = i;
                }
            }

            if (index >= 0 && maxDistance > tolerance)
            {
                Simplify(points, first, index, tolerance, kept);
                kept.Add(index);
                Simplify(points, index, last, tolerance, kept);
            }
        }
    }
}
