// Part of the plain Unity engine stand-in for this project's host: the camera's perspective
// projection on the fixed screen, rays against box colliders, and layers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        Matrix4x4? projection;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineHost.AllObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Always the screen's width over height, even when a targetTexture is set, and it can't be
        /// assigned, unlike Unity's Camera.aspect, which has a setter.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public RenderTexture targetTexture { get; set; }
        public Matrix4x4 projectionMatrix
        {
            get { return projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { projection = value; }
        }
        public void ResetProjectionMatrix() { projection = null; }
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, where this renders the camera's view.
        /// </summary>
        public void Render() { }

        float TanHalf { get { return Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            float t = TanHalf;
            var local = new Vector3((pos.x * 2 - 1) * t * aspect, (pos.y * 2 - 1) * t, 1);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            return ViewportPointToRay(new Vector3(pos.x / Screen.width, pos.y / Screen.height, pos.z));
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = TanHalf;
            if (Mathf.Abs(local.z) < 1e-6f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3((local.x / (local.z * t * aspect) + 1) / 2, (local.y / (local.z * t) + 1) / 2, local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>
        /// Never reports a hit, so only a BoxCollider can be hit by Physics.Raycast here, unlike
        /// Unity, where sphere, capsule and mesh colliders are hit too.
        /// </summary>
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 point) { distance = 0; point = Vector3.zero; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Slab test in the box's own space; the distance is measured back in world space.
        internal override bool Intersect(Ray ray, out float distance, out Vector3 point)
        {
            distance = 0; point = Vector3.zero;
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = Mathf.Abs(size[i]) / 2;
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -half || o[i] > half) return false;
                    continue;
                }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMax < 0) return false;
            // A ray that starts inside the box hits it here at its own origin with distance 0,
            // while Unity doesn't report a collider that contains the ray's origin.
            float t = tMin >= 0 ? tMin : 0;
            point = transform.TransformPoint(o + d * t + center);
            distance = (point - ray.origin).magnitude;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool any = false;
            foreach (GameObject go in EngineHost.AllObjects())
            {
                if (((1 << go.layer) & layerMask) == 0 || !go.activeInHierarchy) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (!c.enabled || !c.Intersect(ray, out float dist, out Vector3 point) || dist > maxDistance) continue;
                    if (any && dist >= hitInfo.distance) continue;
                    hitInfo = new RaycastHit { collider = c, point = point, distance = dist };
                    any = true;
                }
            }
            return any;
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Block" };

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }
    }
}
