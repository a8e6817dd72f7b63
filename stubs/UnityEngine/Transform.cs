// Stand-in for the Unity engine: Transform, the hierarchy and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos = Vector3.zero;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            for (Transform t = newParent; t != null; t = t.parentTransform)
                if (t == this) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                // Local scale is solved per axis from lossyScale, ignoring rotation, and a zero
                // parent axis gives 0. Under rotated, non-uniformly scaled parents this can differ
                // from the scale Unity keeps.
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) Engine.HierarchyActiveChanged(gameObject, nowActive);
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string path) { return Find(path); }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                if (t == p) return true;
            return false;
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>
        /// This is a plain per-axis product of the local scales up the chain, ignoring rotation.
        /// Unity's lossyScale also takes rotated parents with non-uniform scale into account, so
        /// the results can differ there.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
        }

        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 q = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(q.x, s.x), Div(q.y, s.y), Div(q.z, s.z));
        }

    }
}
