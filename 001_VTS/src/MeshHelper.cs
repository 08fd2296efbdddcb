using UnityEngine;

/// <summary>
/// Mesh utilities.
/// </summary>
public static class MeshHelper
{
    /// <summary>
    /// A new mesh with the same vertices, triangles, UVs and normals, so writes to it leave the source alone.
    /// </summary>
    public static Mesh CopyMesh(Mesh source)
    {
        if (source == null)
        {
            return null;
        }
        Mesh copy = new Mesh();
        copy.name = source.name;
        copy.vertices = source.vertices;
        copy.triangles = source.triangles;
        copy.uv = source.uv;
        copy.normals = source.normals;
        return copy;
    }
}
