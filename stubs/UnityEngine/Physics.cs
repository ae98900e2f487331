// Stand-in for the Unity engine's physics queries (UnityEngine): colliders with world bounds, Physics.Raycast against
// MeshColliders (their triangles) and box, capsule and sphere colliders (their boxes), Physics.OverlapSphere, layer masks.
// Not Unity's code; written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
        public int triangleIndex { get; set; }
    }

    public struct LayerMask
    {
        /// <summary>Layer names by number; the host names the project's layers.</summary>
        public static readonly string[] Names = new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" }.Concat(Enumerable.Repeat("", 26)).ToArray();
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(Names, name);
        public static string LayerToName(int layer) => Names[layer];
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | (1 << i));
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => WorldBounds();
        /// <summary>The local box the collider fills, before its transform.</summary>
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);

        internal Bounds WorldBounds()
        {
            var b = LocalBox;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var c = transform.TransformPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                min = Vector3.Min(min, c); max = Vector3.Max(max, c);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>The nearest hit of a ray within a distance, in world space.</summary>
        internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            var b = WorldBounds();
            hit = default;
            // Box, sphere and capsule colliders are hit as the axis-aligned box around their world
            // bounds, unlike Unity, which hits the exact shape with its rotation.
            if (!RayBox(ray, b.min, b.max, out float dist, out Vector3 normal) || dist > maxDistance) return false;
            hit = new RaycastHit { point = ray.GetPoint(dist), normal = normal, distance = dist, collider = this };
            return true;
        }

        internal static bool RayBox(Ray ray, Vector3 min, Vector3 max, out float dist, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero; dist = 0;
            for (int a = 0; a < 3; a++)
            {
                float o = ray.origin[a], d = ray.direction[a];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < min[a] || o > max[a]) return false;
                    continue;
                }
                float t1 = (min[a] - o) / d, t2 = (max[a] - o) / d;
                var n = Vector3.zero; n[a] = -Math.Sign(d);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; normal = n; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0) return false;
            // A ray that starts inside the box hits it here at distance 0, while Unity's raycasts
            // don't detect colliders that contain the ray's origin.
            dist = Math.Max(tmin, 0);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2));
    }

    /// <summary>
    /// In Unity, CharacterController derives directly from Collider, not from CapsuleCollider.
    /// </summary>
    public class CharacterController : CapsuleCollider { }

    /// <summary>Hit against the triangles of its mesh.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBox => sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.zero);

        internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null || sharedMesh.vertexCount == 0) return false;
            var wb = WorldBounds();
            if (!RayBox(ray, wb.min - Vector3.one * 1e-3f, wb.max + Vector3.one * 1e-3f, out float boxDist, out _) || boxDist > maxDistance) return false;
            var local = new Ray(transform.InverseTransformPoint(ray.origin), transform.InverseTransformDirection(ray.direction));
            var v = sharedMesh.vertices; var tri = sharedMesh.triangles;
            float best = float.MaxValue; int bestTri = -1; Vector3 bestNormal = Vector3.zero;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
                var p = Vector3.Cross(local.direction, e2);
                float det = Vector3.Dot(e1, p);
                // Here triangles are hit from either side and convex is ignored, whereas Unity's
                // mesh raycasts skip back faces by default and test a convex mesh collider against
                // its hull.
                if (Math.Abs(det) < 1e-9f) continue;
                var s = local.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                var q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(local.direction, q) / det;
                if (w < 0 || u + w > 1) continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t >= 0 && t < best) { best = t; bestTri = i / 3; bestNormal = Vector3.Cross(e1, e2).normalized; }
            }
            if (bestTri < 0) return false;
            var point = transform.TransformPoint(local.GetPoint(best));
            float dist = Vector3.Distance(ray.origin, point);
            if (dist > maxDistance) return false;
            var normal = transform.TransformDirection(bestNormal);
            if (Vector3.Dot(normal, ray.direction) > 0) normal = -normal;
            hit = new RaycastHit { point = point, normal = normal, distance = dist, collider = this, triangleIndex = bestTri };
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        static IEnumerable<Collider> Active(int mask) => Engine.Colliders.ToList().Where(c => c && c.enabled && c.gameObject.activeInHierarchy && ((1 << c.gameObject.layer) & mask) != 0);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hit = default;
            bool found = false;
            foreach (var c in Active(layerMask))
                if (c.Raycast(ray, maxDistance, out var h) && (!found || h.distance < hit.distance)) { hit = h; found = true; }
            return found;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        /// <summary>The colliders whose boxes reach into the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) => Active(layerMask).Where(c =>
        {
            // Overlap is tested against the collider's world bounding box rather than its exact
            // shape as in Unity, so the empty corners of that box around a sphere or capsule still
            // count.
            var b = c.WorldBounds();
            var nearest = Vector3.Max(b.min, Vector3.Min(position, b.max));
            return (nearest - position).sqrMagnitude <= radius * radius;
        }).ToArray();
    }
}
