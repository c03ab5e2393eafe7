// Part of the plain Unity engine stand-in for this project's host: the things a coroutine
// can yield (the scheduler itself is in EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done, endOfFrame;
        internal int resumeFrame, endOfFrameAt;
        internal float resumeTime;
        internal Func<bool> waitWhile;
        internal Coroutine waitingFor;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>
    /// Has only isDone and allowSceneActivation here, with no progress value or completed event as
    /// in Unity.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool isDoneValue;
        public bool isDone { get { return isDoneValue; } }
        public bool allowSceneActivation { get; set; } = true;
    }
}
