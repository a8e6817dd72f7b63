// Stand-in for the Unity engine: coroutine handles and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeTime;
        internal bool finished;
        internal int frameYielded;
        internal long stampYielded;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>An operation that the stand-in finishes at once; a coroutine waiting on it goes on next frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset { get { return loaded; } }
    }
}
