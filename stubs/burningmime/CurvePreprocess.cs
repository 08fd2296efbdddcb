// Stand-in for burningmime.curves' CurvePreprocess: resamples a polyline to points about minDistance apart.
using System.Collections.Generic;
using UnityEngine;

namespace burningmime.curves
{
    public static partial class CurvePreprocess
    {
        public static List<Vector2> Linearize(List<Vector2> src, float minDistance)
        {
            List<Vector2> result = new List<Vector2>();
            if (src == null || src.Count == 0)
            {
                return result;
            }

            result.Add(src[0]);
            Vector2 last = src[0];
            for (int i = 1; i < src.Count; i++)
            {
                Vector2 next = src[i];
                float distance = Vector2.Distance(last, next);
                while (minDistance > 0f && distance >= minDistance)
                {
                    last = last + (next - last) * (minDistance / distance);
                    result.Add(last);
                    distance = Vector2.Distance(last, next);
                }
            }

            if (result[result.Count - 1] != src[src.Count - 1])
            {
                result.Add(src[src.Count - 1]);
            }

            return result;
        }
    }
}
