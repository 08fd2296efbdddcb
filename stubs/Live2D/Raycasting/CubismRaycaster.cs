// Stand-in for the Live2D Cubism SDK's CubismRaycaster (Live2D.Cubism.Framework.Raycasting): hit-tests a ray against
// the triangles of the model's enabled raycastable drawables, nearest first, with barycentric weights.
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;

namespace Live2D.Cubism.Framework.Raycasting
{
    public partial class CubismRaycaster : MonoBehaviour
    {
        public int Raycast(Ray ray, CubismRaycastHit[] result, float maximumDistance = float.PositiveInfinity)
        {
            List<CubismRaycastHit> hits = new List<CubismRaycastHit>();
            CubismModel model = GetComponent<CubismModel>();
            string modelID = model != null ? model.name : name;
            foreach (CubismDrawable drawable in model != null ? model.Drawables : new CubismDrawable[0])
            {
                CubismRaycastable raycastable = drawable.GetComponent<CubismRaycastable>();
                if (raycastable == null || !raycastable.enabled)
                {
                    continue;
                }

                for (int t = 0; t + 2 < drawable.Indices.Length; t += 3)
                {
                    int[] ids = { drawable.Indices[t], drawable.Indices[t + 1], drawable.Indices[t + 2] };
                    Vector3 a = drawable.transform.TransformPoint(drawable.VertexPositions[ids[0]]);
                    Vector3 b = drawable.transform.TransformPoint(drawable.VertexPositions[ids[1]]);
                    Vector3 c = drawable.transform.TransformPoint(drawable.VertexPositions[ids[2]]);
                    if (!IntersectTriangle(ray, a, b, c, out float distance, out float u, out float v) || distance > maximumDistance)
                    {
                        continue;
                    }

                    Vector3 point = ray.origin + ray.direction * distance;
                    hits.Add(new CubismRaycastHit
                    {
                        Drawable = drawable,
                        Distance = distance,
                        WorldPosition = point,
                        LocalPosition = drawable.transform.InverseTransformPoint(point),
                        BarycentricHit = new CubismRaycastBarycentricHitInfo
                        {
                            modelID = modelID,
                            artMeshID = drawable.Id,
                            vertexID1 = ids[0],
                            vertexID2 = ids[1],
                            vertexID3 = ids[2],
                            vertexWeight1 = 1f - u - v,
                            vertexWeight2 = u,
                            vertexWeight3 = v,
                            hitValid = true
                        }
                    });
                    break;
                }
            }

            hits.Sort((x, y) => x.Distance.CompareTo(y.Distance));
            int count = Math.Min(hits.Count, result.Length);
            hits.CopyTo(0, result, 0, count);
            return count;
        }

        private static bool IntersectTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance, out float u, out float v)
        {
            distance = u = v = 0f;
            Vector3 edge1 = b - a;
            Vector3 edge2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, edge2);
            float determinant = Vector3.Dot(edge1, p);
            if (Mathf.Abs(determinant) < 1e-8f)
            {
                return false;
            }

            Vector3 s = ray.origin - a;
            u = Vector3.Dot(s, p) / determinant;
            Vector3 q = Vector3.Cross(s, edge1);
            v = Vector3.Dot(ray.direction, q) / determinant;
            distance = Vector3.Dot(edge2, q) / determinant;
            return u >= 0f && v >= 0f && u + v <= 1f && distance >= 0f;
        }

        [Serializable]
        public class CubismRaycastBarycentricHitInfo
        {
            public string modelID;

            public string artMeshID;

            public int vertexID1;

            public int vertexID2;

            public int vertexID3;

            public float vertexWeight1;

            public float vertexWeight2;

            public float vertexWeight3;

            public float angle;

            public float size;

            public bool hitValid;
        }
    }
}
