// Stand-in for the Unity engine: Animator holds its current state and parameters; states last a fixed
// length of time (no clips are here), so a state's normalizedTime runs from 0 to 1 over that length.
// A prefab's `events` stand in for its clips' animation events.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal float stateTime;
        internal float stateLength;

        public bool IsName(string name) { return stateName == name || (stateName != null && stateName.EndsWith("." + name)); }

        public float normalizedTime { get { return stateLength > 0 ? stateTime / stateLength : 1f; } }

        public float length { get { return stateLength; } }
    }

    /// <summary>An animation event: when the state has played time seconds, functionName is sent to the object's scripts.</summary>
    [System.Serializable]
    public class AnimationEvent
    {
        public string state;
        public float time;
        public string functionName;
    }

    public class Animator : Behaviour
    {
        /// <summary>How long a state plays, since no clips are here.</summary>
        public const float DefaultStateLength = 1f;

        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        public string defaultState = "";
        public List<AnimationEvent> events = new List<AnimationEvent>();
        [System.NonSerialized] string state;
        [System.NonSerialized] float stateTime;
        [System.NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public string currentState { get { return state ?? defaultState; } }

        public void Play(string stateName) { Play(stateName, -1, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateTime = normalizedTime * DefaultStateLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { stateName = currentState, stateTime = stateTime, stateLength = DefaultStateLength };
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }

        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && (bool)v; }

        /// <summary>As in Unity, an object turned on starts again from its default state.</summary>
        void OnEnable()
        {
            state = null;
            stateTime = 0f;
        }

        void Update()
        {
            float before = stateTime;
            stateTime += (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
            foreach (AnimationEvent e in events)
                if (e.state == currentState && before < e.time && stateTime >= e.time)
                    gameObject.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
