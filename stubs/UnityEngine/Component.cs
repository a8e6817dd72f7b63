// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] GameObject owner;
        [NonSerialized] internal bool awakened;
        [NonSerialized] internal bool started;

        internal void Attach(GameObject go) { owner = go; }

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner != null ? owner.transform : null; } }

        /// <summary>
        /// Any string is accepted as a tag here; Unity rejects one that isn't defined.
        /// </summary>
        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }

        /// <summary>
        /// An undefined tag just gives false here; Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string t) { return owner.tag == t; }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        /// <summary>Whether this component gets its messages now (its object active, and enabled where that applies).</summary>
        internal virtual bool Live { get { return owner != null && !destroyed && owner.activeInHierarchy; } }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && awakened)
                    Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        internal void SetEnabledSilently(bool value) { isEnabled = value; }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject != null && gameObject.activeInHierarchy; } }

        internal override bool Live { get { return isEnabled && base.Live; } }
    }

    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Engine.CallMessage(this, methodName, value) as IEnumerator;
            if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.root == routine); }

        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }

        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.methodName == methodName); }

        public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }

        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }

    }
}
