// Stand-in for Unity's engine: colliders, Physics.Raycast and OverlapSphere against the colliders' world bounds,
// LayerMask, and NavMesh paths as straight lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool on = true;
        public bool enabled { get { return on; } set { on = value; } }
        internal virtual Bounds LocalBounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            }
        }
        /// <summary>
        /// These axis-aligned world bounds stand in for the collider's shape in raycasts and
        /// overlaps. Unity tests the real shape, so a rotated box or a mesh collider can be hit
        /// here at points outside it.
        /// </summary>
        public Bounds bounds { get { return Physics.WorldBounds(transform, LocalBounds); } }
        // Where the ray meets the collider; a ray that starts inside meets its far side, as the inward faces of a
        // scene sphere are met from its centre.
        internal virtual bool Hit(Ray ray, out float distance)
        {
            Bounds b = bounds;
            // Unity's Physics.Raycast reports no hit on a collider the ray starts inside. Here
            // such a ray hits the far side.
            if (!b.Contains(ray.origin)) return b.IntersectRay(ray, out distance);
            distance = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float d = ray.direction[i];
                if (Mathf.Abs(d) < 1e-9f) continue;
                distance = Mathf.Min(distance, ((d > 0 ? b.max[i] : b.min[i]) - ray.origin[i]) / d);
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }
        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            Vector3 oc = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r, disc = b * b - c;
            distance = 0f;
            if (disc < 0f) return false;
            float near = -b - Mathf.Sqrt(disc), far = -b + Mathf.Sqrt(disc);
            // A ray starting inside the sphere takes the far crossing here, where Unity reports no
            // hit on that sphere.
            distance = near >= 0f ? near : far;
            return distance >= 0f;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds; } }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        /// <summary>
        /// Only these two names are known here. Unity also knows its other built-in layers and the
        /// project's own named layers.
        /// </summary>
        public static int NameToLayer(string name) { return name == "Default" ? 0 : name == "UI" ? 5 : -1; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        // The axis-aligned world bounds of a local box under a transform.
        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds b = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return b;
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit { distance = float.PositiveInfinity };
            foreach (Collider c in Colliders(layerMask))
                if (c.Hit(ray, out float d) && d <= maxDistance && d < hit.distance)
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
            return hit.collider != null;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            return Raycast(new Ray(origin, direction), out hit, maxDistance, DefaultRaycastLayers);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, -1); }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        }
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    // No navigation mesh is baked: the walkable ground is the plane y = 0 less the footprints of the colliders on it,
    // and a path is the straight line between its ends.
    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            // The area mask and all obstacles are ignored, so each path is complete with two
            // corners. Unity follows the baked mesh and can report a partial or invalid path.
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
        // The nearest walkable point: the point on the ground below or above, pushed out of any footprint it falls in.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            Vector3 p = new Vector3(sourcePosition.x, 0f, sourcePosition.z);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                Bounds b = c.bounds;
                if (!c.enabled || p.x <= b.min.x || p.x >= b.max.x || p.z <= b.min.z || p.z >= b.max.z) continue;
                float[] push = { b.min.x - p.x, b.max.x - p.x, b.min.z - p.z, b.max.z - p.z };
                int best = 0;
                for (int i = 1; i < 4; i++) if (Mathf.Abs(push[i]) < Mathf.Abs(push[best])) best = i;
                if (best < 2) p.x += push[best]; else p.z += push[best];
            }
            float distance = (p - sourcePosition).magnitude;
            hit = new NavMeshHit { position = p, distance = distance, hit = distance <= maxDistance };
            return hit.hit;
        }
    }
}
