// Stand-in for the game engine's physics queries (ray casts and sphere overlaps against box and
// mesh colliders), its camera rays and Rigidbody, written from the engine's public documentation
// and from what src/ calls. Nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Vector2 textureCoord;
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        internal override void OnAdded() => EngineLoop.colliders.Add(this);
        internal bool Queryable => enabled && gameObject.live;
        internal abstract bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit);
        internal abstract bool Overlaps(Vector3 centre, float radius);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // A ray that starts inside or on the surface of the box does not hit it.
        internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
        {
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(origin) - center;
            Vector3 d = t.InverseTransformPoint(origin + dir) - center - o;
            Vector3 half = size / 2f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > enter) { enter = t1; axis = i; }
                if (t2 < exit) exit = t2;
            }
            if (axis < 0 || exit < enter || enter <= 1e-4f || enter > maxDistance) return false;
            Vector3 n = axis == 0 ? new Vector3(-Math.Sign(d.x), 0, 0) : axis == 1 ? new Vector3(0, -Math.Sign(d.y), 0) : new Vector3(0, 0, -Math.Sign(d.z));
            // The point lies exactly on the face that was hit.
            Vector3 local = o + d * enter;
            if (axis == 0) local.x = n.x * half.x; else if (axis == 1) local.y = n.y * half.y; else local.z = n.z * half.z;
            hit.point = t.TransformPoint(local + center);
            hit.normal = t.TransformDirection(n).normalized;
            hit.distance = enter;
            hit.collider = this;
            return true;
        }

        internal override bool Overlaps(Vector3 centre, float radius)
        {
            Vector3 p = transform.InverseTransformPoint(centre) - center;
            Vector3 half = size / 2f;
            Vector3 closest = new Vector3(Mathf.Clamp(p.x, -half.x, half.x), Mathf.Clamp(p.y, -half.y, half.y), Mathf.Clamp(p.z, -half.z, half.z));
            Vector3 worldClosest = transform.TransformPoint(closest + center);
            return (worldClosest - centre).magnitude <= radius;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Both faces of each triangle are hit in this stub, with the normal turned toward the
        /// ray's origin. In Unity, a ray cast by default passes through a mesh collider's back
        /// faces.
        /// </summary>
        internal override bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
        {
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            Vector2[] uv = sharedMesh.uv;
            bool found = false;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(v[tris[i]]), b = transform.TransformPoint(v[tris[i + 1]]), c = transform.TransformPoint(v[tris[i + 2]]);
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(dir, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f) continue;
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(dir, q) / det;
                if (w < 0f || u + w > 1f) continue;
                float dist = Vector3.Dot(e2, q) / det;
                if (dist <= 1e-4f || dist > maxDistance || (found && dist >= hit.distance)) continue;
                found = true;
                hit.distance = dist;
                hit.point = origin + dir * dist;
                Vector3 n = Vector3.Cross(e1, e2).normalized;
                hit.normal = Vector3.Dot(n, dir) > 0 ? -n : n;
                hit.collider = this;
                if (uv.Length == v.Length)
                {
                    Vector2 ua = uv[tris[i]], ub = uv[tris[i + 1]], uc = uv[tris[i + 2]];
                    hit.textureCoord = ua * (1f - u - w) + ub * u + uc * w;
                }
            }
            return found;
        }

        /// <summary>
        /// Only the mesh's vertices are tested in this stub, unlike Unity, which tests the whole
        /// surface. A sphere that touches the middle of a large triangle without holding any of its
        /// vertices is found in Unity but not here.
        /// </summary>
        internal override bool Overlaps(Vector3 centre, float radius)
        {
            if (sharedMesh == null) return false;
            foreach (Vector3 v in sharedMesh.vertices)
                if ((transform.TransformPoint(v) - centre).magnitude <= radius) return true;
            return false;
        }
    }

    public enum ForceMode { Impulse }

    // Records forces only; nothing is simulated.
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 relativeForce, relativeTorque;
        public void AddRelativeForce(Vector3 force, ForceMode mode) => relativeForce += force;
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => relativeTorque += torque;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (Collider c in EngineLoop.colliders)
            {
                if (!c.Queryable || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h = new RaycastHit();
                if (c.Raycast(origin, dir, maxDistance, ref h) && (!found || h.distance < hit.distance))
                {
                    hit = h;
                    found = true;
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, -1);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in EngineLoop.colliders)
                if (c.Queryable && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Overlaps(position, radius)) found.Add(c);
            return found.ToArray();
        }
    }

    // Orthographic only, as the scene's camera is.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float farClipPlane = 1000f;

        /// <summary>
        /// The ray here starts at the camera's own position, unlike Unity, where it starts on the
        /// near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 screen)
        {
            float sx = (screen.x - Screen.width / 2f) / (Screen.height / 2f);
            float sy = (screen.y - Screen.height / 2f) / (Screen.height / 2f);
            Transform t = transform;
            Vector3 right = t.rotation * Vector3.right, up = t.rotation * Vector3.up, fwd = t.forward;
            return new Ray(t.position + right * (sx * orthographicSize) + up * (sy * orthographicSize), fwd);
        }
    }
}
