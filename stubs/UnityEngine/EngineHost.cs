// Part of the plain Unity engine stand-in for this project's host: the runtime that plays the
// engine's part. It keeps the live objects, sends the life messages at Unity's moments, runs
// frames of fixed game time and the coroutines, and loads the scenes the host registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Each Frame call moves game time on by this fixed step, unlike Unity, where a frame's
        /// delta time is measured from real time.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static int silent;
        static bool inEndOfFrame;
        static string pendingScene;
        static AsyncOperation pendingOperation;

        static string playerFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "player");
        public static string PlayerFolder
        {
            get { return playerFolder; }
            set { playerFolder = value; PlayerPrefs.Reload(); }
        }
        public static bool QuitRequested { get; set; }

        // ---- input set by the host
        internal static Vector3 mousePosition;
        internal static bool mouseHeld, mouseHeldBefore;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static void SetMouse(Vector3 screenPos, bool held)
        {
            mousePosition = screenPos;
            mouseHeld = held;
        }
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        public static IEnumerable<GameObject> AllObjects() { return objects.ToArray(); }

        // ---- scenes
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' is not registered.");
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
            silent++;
            try { build(); }
            finally { silent--; }
            ActivateAll();
        }

        internal static void RequestScene(string name, AsyncOperation op)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            pendingScene = name;
            pendingOperation = op;
        }

        static void LoadPendingScene()
        {
            if (pendingScene == null) return;
            if (!pendingOperation.allowSceneActivation) return;
            string name = pendingScene;
            AsyncOperation op = pendingOperation;
            pendingScene = null;
            pendingOperation = null;
            LoadScene(name);
            op.isDoneValue = true;
        }

        // ---- one frame
        public static void Frame()
        {
            Time.Advance(FrameTime);
            Input.BeginFrame(mouseHeld && !mouseHeldBefore, !mouseHeld && mouseHeldBefore);
            LoadPendingScene();

            for (bool any = true; any;)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !mb.awoken || !Runs(mb)) continue;
                    mb.started = true;
                    any = true;
                    Send(mb, "Start");
                }
            }
            // No FixedUpdate message is sent and no physics step runs in a frame here, unlike
            // Unity.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Runs(mb)) Send(mb, "Update");

            foreach (Coroutine c in coroutines.ToArray())
                if (Ready(c)) Step(c);

            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Runs(mb)) Send(mb, "LateUpdate");

            inEndOfFrame = true;
            foreach (Coroutine c in coroutines.Where(c => c.endOfFrame && c.endOfFrameAt <= Time.frameCount).ToArray())
            {
                if (c.done) continue;
                c.endOfFrame = false;
                Step(c);
            }
            inEndOfFrame = false;

            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.Value > Time.time + 1e-4f) continue;
                destroyQueue.Remove(entry);
                if (!entry.Key.destroyed) DestroyNow(entry.Key);
            }
            behaviours.RemoveAll(b => b.destroyed);

            mouseHeldBefore = mouseHeld;
            keysDown.Clear();
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabledValue && mb.gameObject.activeInHierarchy;
        }

        // ---- registration and life messages
        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void RegisterComponent(Component c) { if (c is MonoBehaviour mb) behaviours.Add(mb); }
        internal static void BeginSilent() { silent++; }
        internal static void EndSilent() { silent--; }

        static MethodInfo FindMessage(Type type, string name, int parameters)
        {
            var key = (type, name + parameters);
            if (messageCache.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            messageCache[key] = found;
            return found;
        }

        internal static void Send(MonoBehaviour mb, string name) { Invoke(mb, name, null, false); }
        internal static void SendWithArgument(MonoBehaviour mb, string name, object arg) { Invoke(mb, name, arg, true); }
        internal static void SendToAsset(ScriptableObject so, string name)
        {
            MethodInfo m = so.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return;
            try { m.Invoke(so, null); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        static void Invoke(MonoBehaviour mb, string name, object arg, bool withArg)
        {
            MethodInfo m = FindMessage(mb.GetType(), name, withArg ? 1 : 0);
            if (m == null) return;
            object result;
            try { result = m.Invoke(mb, withArg ? new[] { arg } : null); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return; }
            // Any message whose method returns an IEnumerator, Awake and Update included, is run
            // as a coroutine here, while Unity allows this for Start and some event messages but
            // not for Update.
            if (result is IEnumerator routine && !mb.destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
        }

        internal static void LogException(Exception e)
        {
            // Logs an error carrying at most the first four stack lines, where Unity logs the
            // exception itself with its whole stack trace.
            string where = e.StackTrace == null ? "" : " at " + string.Join(" <- ", e.StackTrace.Split('\n').Take(4).Select(s => s.Trim().Replace("at ", "")));
            Debug.LogError(e.GetType().Name + ": " + e.Message + where);
        }

        static List<MonoBehaviour> Subtree(GameObject root, bool activeOnly)
        {
            var list = new List<MonoBehaviour>();
            void Walk(Transform t)
            {
                if (activeOnly && !t.gameObject.activeSelf) return;
                list.AddRange(t.gameObject.components.OfType<MonoBehaviour>());
                foreach (Transform c in t.children.ToArray()) Walk(c);
            }
            Walk(root.transform);
            return list;
        }

        // Awake (once), then OnEnable, then OnApplicationPause(false) for the new ones.
        internal static void Activated(GameObject root)
        {
            if (silent > 0 || !root.activeInHierarchy) return;
            foreach (MonoBehaviour mb in Subtree(root, true))
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                bool fresh = !mb.awoken;
                if (fresh) { mb.awoken = true; Send(mb, "Awake"); }
                EnableIfDue(mb);
                if (fresh && !mb.destroyed) SendWithArgument(mb, "OnApplicationPause", false);
            }
        }

        // After a scene build: every Awake first, then every OnEnable.
        static void ActivateAll()
        {
            var list = objects.Where(g => !g.destroyed && g.transform.parent == null && g.activeSelf)
                .SelectMany(g => Subtree(g, true)).ToList();
            var fresh = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in list)
            {
                if (mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                mb.awoken = true;
                fresh.Add(mb);
                Send(mb, "Awake");
            }
            foreach (MonoBehaviour mb in list) EnableIfDue(mb);
            foreach (MonoBehaviour mb in fresh)
                if (!mb.destroyed) SendWithArgument(mb, "OnApplicationPause", false);
        }

        static void EnableIfDue(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.awoken || mb.enabledState || !mb.enabledValue || !mb.gameObject.activeInHierarchy) return;
            mb.enabledState = true;
            Send(mb, "OnEnable");
        }
        static void DisableIfDue(MonoBehaviour mb)
        {
            if (!mb.enabledState) return;
            mb.enabledState = false;
            Send(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || silent > 0) return;
            if (now) { Activated(go); return; }
            foreach (MonoBehaviour mb in Subtree(go, false))
            {
                StopCoroutines(mb);
                DisableIfDue(mb);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (silent > 0) return;
            if (mb.enabledValue) EnableIfDue(mb);
            else DisableIfDue(mb);
        }

        // ---- destruction
        internal static void QueueDestroy(Object obj, float time)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                void Walk(Transform t) { all.Add(t.gameObject); foreach (Transform c in t.children) Walk(c); }
                Walk(go.transform);
                var mbs = Subtree(go, false);
                foreach (MonoBehaviour mb in mbs) { StopCoroutines(mb); DisableIfDue(mb); }
                foreach (MonoBehaviour mb in mbs) if (mb.awoken) Send(mb, "OnDestroy");
                go.transform.AttachTo(null);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    DisableIfDue(mb);
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static bool Ready(Coroutine c)
        {
            if (c.done || c.endOfFrame || c.waitingFor != null) return false;
            if (Time.frameCount < c.resumeFrame || Time.time + 1e-4f < c.resumeTime) return false;
            return c.waitWhile == null || !c.waitWhile();
        }

        static void Step(Coroutine c)
        {
            if (c.owner.destroyed) { Finish(c, false); return; }
            c.waitWhile = null;
            c.resumeTime = 0;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (c.done) return;
            if (!more) { Finish(c, true); return; }
            object y = c.routine.Current;
            c.resumeFrame = Time.frameCount + 1;
            switch (y)
            {
                case WaitForSeconds w:
                    c.resumeTime = Time.time + w.seconds;
                    break;
                case WaitForEndOfFrame _:
                    c.endOfFrame = true;
                    c.endOfFrameAt = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                    break;
                case Coroutine nested:
                    if (!nested.done) { c.waitingFor = nested; nested.waiters.Add(c); }
                    break;
                case CustomYieldInstruction custom:
                    c.waitWhile = () => custom.keepWaiting;
                    break;
                case IEnumerator inner:
                    Coroutine child = StartCoroutine(c.owner, inner);
                    if (!child.done) { c.waitingFor = child; child.waiters.Add(c); }
                    break;
                case AsyncOperation op:
                    c.waitWhile = () => !op.isDone;
                    break;
            }
        }

        static void Finish(Coroutine c, bool resumeWaiters)
        {
            c.done = true;
            coroutines.Remove(c);
            foreach (Coroutine w in c.waiters.ToArray())
            {
                w.waitingFor = null;
                if (resumeWaiters && !w.done) Step(w);
            }
            c.waiters.Clear();
        }

        internal static void StopCoroutine(Coroutine c) { if (!c.done) Finish(c, false); }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner).ToArray()) Finish(c, false);
        }
    }
}
