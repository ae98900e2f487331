/*
 * Works out per-vertex tangents for a mesh. Each triangle's position and uv differences give an s
 * (tangent) and a t (bitangent) direction, which is added to all three of its vertices. Each
 * vertex's summed s is then made perpendicular to its normal and normalized, and w is set from the
 * handedness of the summed t.
 */
using UnityEngine;

namespace JalleNor.PixCraft.Util
{
    /// <summary>
    /// Works out mesh tangents for normal mapped materials
    /// </summary>
    public static class TangentSolver
    {
        /// <summary>
        /// Sets the mesh's tangents from its triangles, uvs and normals; w holds the handedness
        /// </summary>
        public static void SolveTangentsFast(Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = mesh.uv;
            int[] triangles = mesh.triangles;
            Vector3[] sDirections = new Vector3[vertices.Length];
            Vector3[] tDirections = new Vector3[vertices.Length];

            for (int t = 0; t < triangles.Length; t += 3)
            {
                int i1 = triangles[t], i2 = triangles[t + 1], i3 = triangles[t + 2];
                Vector3 e1 = vertices[i2] - vertices[i1];
                Vector3 e2 = vertices[i3] - vertices[i1];
                Vector2 d1 = uvs[i2] - uvs[i1];
                Vector2 d2 = uvs[i3] - uvs[i1];
                float det = d1.x * d2.y - d2.x * d1.y;
                // When a triangle's uvs are collinear or repeated, the determinant is zero, so r
                // is set to 0 and the triangle adds nothing instead of dividing by zero.
                float r = det == 0f ? 0f : 1f / det;
                Vector3 s = (e1 * d2.y - e2 * d1.y) * r;
                Vector3 u = (e2 * d1.x - e1 * d2.x) * r;

                sDirections[i1] += s;
                sDirections[i2] += s;
                sDirections[i3] += s;
                tDirections[i1] += u;
                tDirections[i2] += u;
                tDirections[i3] += u;
            }

            Vector4[] tangents = new Vector4[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 n = normals[i];
                // Taking away the normal's share of s leaves only the part in the surface plane. A
                // vertex that no triangle gave any direction ends up with a zero tangent.
                Vector3 tangent = (sDirections[i] - n * Vector3.Dot(n, sDirections[i])).normalized;
                // w is -1 where the summed t points against cross(n, s), as with mirrored uvs, and
                // 1 otherwise, including when t is zero.
                float w = Vector3.Dot(Vector3.Cross(n, sDirections[i]), tDirections[i]) < 0f ? -1f : 1f;
                tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z, w);
            }

            mesh.tangents = tangents;
        }
    }
}
