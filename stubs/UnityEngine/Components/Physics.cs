// Stand-in for Unity engine physics: Collider, BoxCollider, SphereCollider, CapsuleCollider, Rigidbody, Collision and
// Physics. Nothing is simulated (bodies keep what they are given); raycasts are computed against the enabled colliders
// of active objects in the scene, from their transforms, nearest first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return gameObject == null ? null : gameObject.GetComponentInParent<Rigidbody>(); } }

        /// <summary>Ray test in world space; false when not hit within maxDistance.</summary>
        internal virtual bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }

        internal float MaxScale { get { Vector3 s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }

        internal static bool HitSphere(Ray ray, float maxDistance, Vector3 c, float r, Collider col, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 m = ray.origin - c;
            float b = Vector3.Dot(m, ray.direction), cc = Vector3.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            // A ray that starts inside the sphere or capsule is reported as a hit at distance 0
            // here; Unity's raycasts do not detect a collider that contains the ray's origin.
            float dist = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            if (dist > maxDistance) return false;
            Vector3 p = ray.GetPoint(dist);
            hit = new RaycastHit { point = p, normal = (p - c).normalized, distance = dist, collider = col };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The ray is taken into the box's rotated frame (unit speed kept, so distances carry over) and slab-tested.
        internal override bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 o = inv * (ray.origin - t.position), d = inv * ray.direction;
            Vector3 c = Vector3.Scale(center, scale), s = Vector3.Scale(size, scale);
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            float dist;
            if (!new Bounds(c, s).IntersectRay(new Ray(o, d), out dist) || dist > maxDistance) return false;
            Vector3 rel = o + d.normalized * dist - c, half = s * 0.5f, n = Vector3.zero;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = Math.Abs(Math.Abs(rel[i]) - half[i]);
                if (gap < best) { best = gap; n = Vector3.zero; n[i] = rel[i] >= 0f ? 1f : -1f; }
            }
            hit = new RaycastHit { point = ray.GetPoint(dist), normal = t.rotation * n, distance = dist, collider = this };
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            return HitSphere(ray, maxDistance, transform.TransformPoint(center), radius * MaxScale, this, out hit);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        // The sphere on the capsule's axis nearest the ray's line is the one the ray meets first.
        internal override bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            Vector3 axis = Vector3.zero;
            axis[Mathf.Clamp(direction, 0, 2)] = 1f;
            float half = Math.Max(0f, height * 0.5f - radius);
            Vector3 a = transform.TransformPoint(center + axis * half), b = transform.TransformPoint(center - axis * half);
            Vector3 d1 = ray.direction, d2 = b - a, r = ray.origin - a;
            float e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), c = Vector3.Dot(d1, r), bb = Vector3.Dot(d1, d2);
            float denom = e - bb * bb;
            float s = denom > 1e-12f ? Math.Max(0f, (bb * f - c * e) / denom) : 0f;
            Vector3 onRay = ray.GetPoint(s);
            Vector3 nearest = e < 1e-12f ? a : a + d2 * Mathf.Clamp01(Vector3.Dot(onRay - a, d2) / e);
            return HitSphere(ray, maxDistance, nearest, radius * MaxScale, this, out hit);
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
    }

    /// <summary>
    /// Only the collider is carried here; Unity's Collision also reports contact points, impulse
    /// and relative velocity.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                RaycastHit h;
                if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && c.Hit(ray, maxDistance, out h)) hits.Add(h);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var all = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = all.Length > 0 ? all[0] : new RaycastHit();
            return all.Length > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
    }
}
