// Stand-in for burningmime.curves' CubicBezier: one cubic Bezier segment given by its four points.
using UnityEngine;

namespace burningmime.curves
{
    public readonly partial struct CubicBezier
    {
        public readonly Vector2 p0;
        public readonly Vector2 p1;
        public readonly Vector2 p2;
        public readonly Vector2 p3;

        public CubicBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }

        public Vector2 Sample(float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }
    }
}
