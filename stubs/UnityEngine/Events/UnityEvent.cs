// Part of the plain Unity engine stand-in for this project's host: UnityEngine.Events.
// It renders nothing; an event keeps its listeners and calls them when invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        // A listener on a method of an engine object is kept as (object, method name), so that
        // Instantiate carries it to the copy's objects, as Unity does with listeners set in a scene.
        [Serializable]
        class Call
        {
            public Object target;
            public string methodName;
            public UnityAction action;
        }

        List<Call> calls = new List<Call>();
        readonly List<UnityAction> others = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            Object target = call.Target as Object;
            if (target is null)
            {
                others.Add(call);
                return;
            }
            foreach (Call c in calls)
                if (ReferenceEquals(c.target, target) && c.methodName == call.Method.Name)
                    return;
            calls.Add(new Call { target = target, methodName = call.Method.Name, action = call });
        }


        public void RemoveAllListeners() { calls.Clear(); others.Clear(); }

        public void Invoke()
        {
            foreach (Call c in calls.ToArray())
            {
                if (c.action == null)
                    c.action = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), c.target, c.methodName);
                c.action();
            }
            foreach (UnityAction call in others.ToArray())
                call();
        }
    }
}
