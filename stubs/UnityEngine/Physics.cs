// Plain stand-in for the Unity engine (UnityEngine.Physics): no simulation. Trigger messages between
// enabled colliders whose bounds overlap (at least one a trigger), and casts against collider bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Box colliders are tested as axis-aligned boxes, so a rotated box acts unrotated, where Unity
    /// uses its oriented shape; nothing is simulated.
    /// </summary>
    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Clear() { touching.Clear(); }

        static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (var go in EngineHost.LiveObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is Collider col && col.enabled && !col.destroyed) list.Add(col);
            return list;
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 ca = a.Center, cb = b.Center, ea = a.Extents, eb = b.Extents;
            if (a is SphereCollider && b is SphereCollider) return (ca - cb).magnitude < ea.x + eb.x;
            if (a is SphereCollider || b is SphereCollider)
            {
                Vector3 center = a is SphereCollider ? ca : cb, boxCenter = a is SphereCollider ? cb : ca;
                Vector3 box = a is SphereCollider ? eb : ea;
                float r = a is SphereCollider ? ea.x : eb.x;
                Vector3 nearest = Vector3.Max(boxCenter - box, Vector3.Min(boxCenter + box, center));
                return (nearest - center).magnitude < r;
            }
            return Math.Abs(ca.x - cb.x) < ea.x + eb.x && Math.Abs(ca.y - cb.y) < ea.y + eb.y && Math.Abs(ca.z - cb.z) < ea.z + eb.z;
        }

        internal static void CheckTriggers()
        {
            var colliders = LiveColliders().Select(c => (c, min: c.Center.x - c.Extents.x, max: c.Center.x + c.Extents.x)).OrderBy(e => e.min).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count && colliders[j].min <= colliders[i].max; j++)
                {
                    Collider a = colliders[i].c, b = colliders[j].c;
                    // Unlike Unity, a trigger pair fires without either collider having a
                    // Rigidbody.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(a, b)) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(pair);
                }
            var before = touching;
            touching = now;
            foreach (var pair in now)
            {
                string message = before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                Deliver(pair.Item1, message, pair.Item2);
                Deliver(pair.Item2, message, pair.Item1);
            }
            foreach (var pair in before)
                if (!now.Contains(pair) && pair.Item1 && pair.Item2)
                {
                    Deliver(pair.Item1, "OnTriggerExit", pair.Item2);
                    Deliver(pair.Item2, "OnTriggerExit", pair.Item1);
                }
        }

        static void Deliver(Collider self, string message, Collider other)
        {
            if (!self || !other) return;
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var go in targets)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour b && b.awoken && !b.destroyed) Messages.Send(b, message, other);
        }

        static IEnumerable<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, bool allowInside)
        {
            Vector3 dir = direction.normalized;
            foreach (var col in LiveColliders())
            {
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                Vector3 center = col.Center, ext = col.Extents;
                float enter;
                Vector3 normal;
                if (col is SphereCollider)
                {
                    float r = ext.x + radius;
                    Vector3 m = origin - center;
                    float b = Vector3.Dot(m, dir), c = m.sqrMagnitude - r * r;
                    if (c > 0f && b > 0f) continue;
                    float disc = b * b - c;
                    if (disc < 0f) continue;
                    enter = -b - (float)Math.Sqrt(disc);
                    normal = (origin + dir * enter - center).normalized;
                }
                else
                {
                    enter = float.NegativeInfinity;
                    float exit = float.PositiveInfinity;
                    normal = Vector3.zero;
                    bool miss = false;
                    for (int axis = 0; axis < 3 && !miss; axis++)
                    {
                        // Box bounds are widened by the sphere radius on each axis, so near edges
                        // and corners the sweep hits earlier, or hits where Unity's exact sphere
                        // sweep misses.
                        float o = Get(origin, axis), d = Get(dir, axis), lo = Get(center, axis) - Get(ext, axis) - radius, hi = Get(center, axis) + Get(ext, axis) + radius;
                        if (Math.Abs(d) < 1e-8f)
                        {
                            miss = o < lo || o > hi;
                            continue;
                        }
                        float t1 = (lo - o) / d, t2 = (hi - o) / d;
                        if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                        if (t1 > enter)
                        {
                            enter = t1;
                            normal = Vector3.zero;
                            if (axis == 0) normal.x = -Math.Sign(d); else if (axis == 1) normal.y = -Math.Sign(d); else normal.z = -Math.Sign(d);
                        }
                        exit = Math.Min(exit, t2);
                        miss = enter > exit || exit < 0f;
                    }
                    if (miss) continue;
                }
                if (enter > maxDistance) continue;
                if (enter < 0f)
                {
                    if (!allowInside) continue;
                    yield return new RaycastHit { collider = col, distance = 0f, point = Vector3.zero, normal = -dir };
                    continue;
                }
                yield return new RaycastHit { collider = col, distance = enter, point = origin + dir * enter, normal = normal };
            }
        }

        static float Get(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, false).Any();
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            int n = 0;
            // Hits are sorted nearest first, so a full results array keeps the nearest; Unity
            // gives NonAlloc hits in no set order.
            foreach (var hit in Cast(origin, radius, direction, maxDistance, layerMask, true).OrderBy(h => h.distance))
            {
                if (n == results.Length) break;
                results[n++] = hit;
            }
            return n;
        }
    }
}
