// Part of the plain Unity engine stand-in for this project's host: the transform hierarchy
// and its math (local and world position, rotation, scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal void CopyFrom(Transform old)
        {
            localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
            parentValue = old.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            foreach (Transform c in old.children) { children.Add(c); c.parentValue = this; }
        }

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }

        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentValue) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            AttachTo(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
                // A parent scale axis of zero gives a local scale of zero on that axis.
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            EngineHost.ActiveChanged(gameObject, was);
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        internal void AttachTo(Transform parent)
        {
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = parent;
            if (parent != null) parent.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is, unlike Unity, which also reorders root
            // objects.
            if (parentValue == null) return;
            var list = parentValue.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }


        public Vector3 position
        {
            get { return parentValue != null ? parentValue.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentValue != null ? parentValue.InverseTransformPoint(value) : value; }
        }
        public Quaternion rotation
        {
            get { return parentValue != null ? parentValue.rotation * localRotation : localRotation; }
            set { localRotation = parentValue != null ? Quaternion.Inverse(parentValue.rotation) * value : value; }
        }
        public Vector3 lossyScale
        {
            get { return parentValue != null ? Vector3.Scale(parentValue.lossyScale, localScale) : localScale; }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentValue != null ? parentValue.TransformPoint(local) : local;
        }
        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 local = localRotation * Vector3.Scale(localScale, v);
            return parentValue != null ? parentValue.TransformVector(local) : local;
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentValue != null ? parentValue.InverseTransformPoint(p) : p;
            return InvScale(Quaternion.Inverse(localRotation) * (inParent - localPosition));
        }
        Vector3 InvScale(Vector3 v)
        {
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
    }

    // UI layout values are held, not computed; rect is derived from sizeDelta only.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
    }
}
