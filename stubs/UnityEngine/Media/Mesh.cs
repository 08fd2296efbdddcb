// Stand-in for the engine's Mesh, MeshFilter and MeshTopology (UnityEngine): vertex data kept in arrays; bounds
// are recalculated from the vertices.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public partial class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private int[] meshTriangles = new int[0];

        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; }
        public int subMeshCount { get; set; } = 1;
        public bool isReadable { get { return true; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])meshVertices.Clone(); }
            set
            {
                meshVertices = value ?? new Vector3[0];
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])meshTriangles.Clone(); }
            set { meshTriangles = value ?? new int[0]; }
        }

        public int vertexCount { get { return meshVertices.Length; } }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool keepVertexLayout)
        {
            meshVertices = new Vector3[0];
            meshTriangles = new int[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
            colors32 = new Color32[0];
            bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                bounds = default(Bounds);
                return;
            }
            Vector3 min = meshVertices[0], max = meshVertices[0];
            foreach (Vector3 v in meshVertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[meshVertices.Length];
            for (int i = 0; i + 2 < meshTriangles.Length; i += 3)
            {
                int a = meshTriangles[i], b = meshTriangles[i + 1], c = meshTriangles[i + 2];
                Vector3 face = Vector3.Cross(meshVertices[b] - meshVertices[a], meshVertices[c] - meshVertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            normals = n;
        }

        public void RecalculateTangents()
        {
        }

        public void MarkDynamic()
        {
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        public void Optimize()
        {
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        public void SetVertices(Vector3[] inVertices)
        {
            vertices = inVertices;
        }

        public void GetVertices(List<Vector3> result)
        {
            result.Clear();
            result.AddRange(meshVertices);
        }

        public void SetTriangles(int[] inTriangles, int submesh)
        {
            triangles = inTriangles;
        }

        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            triangles = inTriangles.ToArray();
        }

        public int[] GetTriangles(int submesh)
        {
            return triangles;
        }

        public void GetTriangles(List<int> result, int submesh)
        {
            result.Clear();
            result.AddRange(meshTriangles);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            triangles = indices;
        }

        public int[] GetIndices(int submesh)
        {
            return triangles;
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
            {
                uv = uvs.ToArray();
            }
            else
            {
                uv2 = uvs.ToArray();
            }
        }

        public void GetUVs(int channel, List<Vector2> result)
        {
            result.Clear();
            result.AddRange(channel == 0 ? uv : uv2);
        }

        public void SetColors(List<Color> inColors)
        {
            colors = inColors.ToArray();
        }

        public void SetColors(List<Color32> inColors)
        {
            colors32 = inColors.ToArray();
        }

        public void GetNormals(List<Vector3> result)
        {
            result.Clear();
            result.AddRange(normals);
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            normals = inNormals.ToArray();
        }
    }

    public partial class MeshFilter : Component
    {
        private Mesh filterMesh;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (filterMesh == null)
                {
                    filterMesh = sharedMesh ?? new Mesh();
                    sharedMesh = filterMesh;
                }
                return filterMesh;
            }
            set
            {
                filterMesh = value;
                sharedMesh = value;
            }
        }
    }
}
