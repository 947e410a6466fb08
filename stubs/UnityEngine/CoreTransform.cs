// Engine stand-in (CORE): Transform hierarchy with local and world transforms, and RectTransform layout values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [EngineState] internal Transform parentT;
        [EngineState] internal List<Transform> children = new List<Transform>();
        Vector3 lp; Quaternion lr = Quaternion.identity; Vector3 ls = Vector3.one;
        /// <summary>
        /// Only the transform whose own local value is written gets this flag set, and its children
        /// keep theirs; in Unity, moving, turning or scaling a parent also flags its children.
        /// </summary>
        public bool hasChanged = true;
        internal Transform() { }

        static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z); }

        public virtual Vector3 localPosition { get { return lp; } set { lp = value; hasChanged = true; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; hasChanged = true; } }
        public Vector3 localScale { get { return ls; } set { ls = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 position { get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); } set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); } }
        public Quaternion rotation { get { return parentT == null ? lr : parentT.rotation * lr; } set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Matrix4x4 localToWorldMatrix { get { var m = Matrix4x4.TRS(localPosition, lr, ls); return parentT == null ? m : parentT.localToWorldMatrix * m; } }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 TransformPoint(Vector3 p) { var v = localPosition + lr * Vector3.Scale(ls, p); return parentT == null ? v : parentT.TransformPoint(v); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p) { if (parentT != null) p = parentT.InverseTransformPoint(p); return Div(Quaternion.Inverse(lr) * (p - localPosition), ls); }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
        public Vector3 TransformVector(Vector3 v) { v = lr * Vector3.Scale(ls, v); return parentT == null ? v : parentT.TransformVector(v); }
        public Vector3 TransformVector(float x, float y, float z) { return TransformVector(new Vector3(x, y, z)); }
        public Vector3 InverseTransformVector(Vector3 v) { if (parentT != null) v = parentT.InverseTransformVector(v); return Div(Quaternion.Inverse(lr) * v, ls); }
        public Vector3 InverseTransformVector(float x, float y, float z) { return InverseTransformVector(new Vector3(x, y, z)); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo == null ? translation : relativeTo.TransformDirection(translation); }
        public void Translate(float x, float y, float z, Transform relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
        public void Rotate(Vector3 eulerAngles, Space relativeTo) { Turn(Quaternion.Euler(eulerAngles), relativeTo); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo) { Turn(Quaternion.AngleAxis(angle, axis), relativeTo); }
        void Turn(Quaternion q, Space relativeTo) { if (relativeTo == Space.Self) localRotation = lr * q; else rotation = q * rotation; }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

        // Hierarchy
        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        public int GetChildCount() { return children.Count; }
        public Transform GetChild(int index) { if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds"); return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays) { if (Reparent(p, worldPositionStays)) gameObject.RefreshTree(); }
        internal bool Reparent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return false;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself"); return false; }
            Vector3 wp = position, sc = lossyScale; Quaternion wr = rotation;
            SetParentRaw(p);
            if (worldPositionStays) { position = wp; rotation = wr; localScale = p == null ? sc : Div(sc, p.lossyScale); }
            return true;
        }
        internal void SetParentRaw(Transform p)
        {
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            hasChanged = true;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        /// <summary>
        /// A root transform reports 0 here, and SetSiblingIndex leaves it unchanged; in Unity, root
        /// objects keep an order among the scene's roots and report their place in it.
        /// </summary>
        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            var l = parentT.children; l.Remove(this); l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }

        // Turns this transform into another type (RectTransform) in place: same object slot, parent, children and local values.
        internal Transform ReplaceWith(Transform n)
        {
            var go = gameObject;
            n.gameObjectRef = go; go.components[go.components.IndexOf(this)] = n;
            n.parentT = parentT; if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = n;
            n.children = children; foreach (var c in children) c.parentT = n;
            n.localRotation = lr; n.localScale = ls; n.localPosition = localPosition;
            destroyed = true;
            return n;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100), anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        float z;

        Vector2 ParentSize() { var p = parentT as RectTransform; return p != null ? p.rect.size : Vector2.zero; }
        Vector2 AnchorPoint()
        {
            var p = parentT as RectTransform; var ps = ParentSize();
            var min = p != null ? p.rect.min : Vector2.zero;
            return min + Vector2.Scale(ps, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
        }
        // The local position follows the anchored position, so that world positions stay right when the parent's size changes.
        public override Vector3 localPosition
        {
            get { var a = AnchorPoint() + anchoredPosition; return new Vector3(a.x, a.y, z); }
            set { anchoredPosition = new Vector2(value.x, value.y) - AnchorPoint(); z = value.z; hasChanged = true; }
        }
        public Vector3 anchoredPosition3D { get { return new Vector3(anchoredPosition.x, anchoredPosition.y, z); } set { anchoredPosition = new Vector2(value.x, value.y); z = value.z; } }
        public Rect rect
        {
            get
            {
                var s = Vector2.Scale(ParentSize(), anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        /// <summary>
        /// A null array, or one shorter than four, throws here; Unity logs an error and returns
        /// without writing anything.
        /// </summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax); corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis; var s = sizeDelta;
            s[i] = size - ParentSize()[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Left || edge == Edge.Right ? 0 : 1; bool end = edge == Edge.Right || edge == Edge.Top;
            var amin = anchorMin; var amax = anchorMax; amin[i] = amax[i] = end ? 1 : 0; anchorMin = amin; anchorMax = amax;
            var s = sizeDelta; s[i] = size; sizeDelta = s;
            var a = anchoredPosition; a[i] = end ? -inset - size * (1 - pivot[i]) : inset + size * pivot[i]; anchoredPosition = a;
        }
    }

    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }
}
