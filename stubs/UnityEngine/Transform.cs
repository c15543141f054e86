// Stand-in for the Unity engine's Transform and RectTransform: the hierarchy (parent, ordered
// children, paths), local and world position/rotation; a RectTransform keeps its anchors and size
// and computes its rect (pivot at the centre) from its parent's, with no layout pass.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parent_;
        List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parent_;
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parent_)) return;
            Vector3 wp = position; Quaternion wr = rotation;
            bool was = gameObject.activeInHierarchy;
            parent_?.children.Remove(this);
            parent_ = p;
            p?.children.Add(this);
            // Only world position and rotation are restored. Unlike Unity, localScale is left as
            // it was, so the world scale can change under a scaled parent.
            if (worldPositionStays) { position = wp; rotation = wr; }
            if (was != gameObject.activeInHierarchy) EngineHost.Propagate(gameObject);
        }

        public Vector3 position
        {
            get => parent_ is null ? localPosition : parent_.TransformPoint(localPosition);
            set => localPosition = parent_ is null ? value : parent_.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent_ is null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ is null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);

        public Vector3 TransformPoint(Vector3 p)
        {
            p = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent_ is null ? p : parent_.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(parent_ is null)) p = parent_.InverseTransformPoint(p);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var n in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == n)) is null) return null;
            return t;
        }

        /// <summary>
        /// A root transform reports 0 here, and SetSiblingIndex leaves it where it is. Unity also
        /// orders root objects within the scene.
        /// </summary>
        public int GetSiblingIndex() => parent_?.children.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            var s = parent_?.children;
            if (s == null) return;
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal void Detach() => parent_?.children.Remove(this);

        // Swaps this transform for t (a RectTransform added to the object), keeping place and state.
        internal Transform ReplaceBy(Transform t)
        {
            t.gameObject = gameObject; t.parent_ = parent_; t.children = children;
            t.localPosition = localPosition; t.localRotation = localRotation; t.localScale = localScale;
            foreach (var c in children) c.parent_ = t;
            if (!(parent_ is null)) parent_.children[parent_.children.IndexOf(this)] = t;
            gameObject.components[gameObject.components.IndexOf(this)] = t;
            destroyed = true;
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Rect rect
        {
            get
            {
                Vector2 s = sizeDelta;
                if (parent is RectTransform p)
                {
                    Rect r = p.rect;
                    s += new Vector2((anchorMax.x - anchorMin.x) * r.width, (anchorMax.y - anchorMin.y) * r.height);
                }
                return new Rect(-0.5f * s.x, -0.5f * s.y, s.x, s.y);
            }
        }
    }
}
