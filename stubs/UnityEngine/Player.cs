// Stand-in for Unity's engine: the host's part. Player runs the frames that Unity's player would run:
// Start of new behaviours, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, then the pending Destroy calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static bool quitting;

        public static bool Running { get { return !quitting; } }

        internal static void Add(Behaviour b) { behaviours.Add(b); }
        internal static void Later(float time, Object obj) { destroyQueue.Add(new KeyValuePair<float, Object>(time, obj)); }
        internal static float Clock { get { return (float)clock.Elapsed.TotalSeconds; } }

        // Runs frames until Application.Quit, or until maxSeconds pass when it is above zero.
        public static void Run(float maxSeconds = 0f, int frameMilliseconds = 16)
        {
            float end = Clock + maxSeconds;
            while (!quitting && (maxSeconds <= 0f || Clock < end))
            {
                Frame();
                System.Threading.Thread.Sleep(frameMilliseconds);
            }
            // Only OnApplicationQuit is sent here. Unity goes on to disable and destroy the
            // objects, calling OnDisable and OnDestroy.
            if (quitting) Call("OnApplicationQuit");
        }

        // A fresh start: every object is destroyed at once and Application.Quit is forgotten.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray()) if (go) go.DestroyNow();
            behaviours.Clear();
            destroyQueue.Clear();
            quitting = false;
        }

        public static void Frame()
        {
            Time.NextFrame(Clock);
            Behaviour[] now = behaviours.Where(b => !b.destroyed).ToArray();
            foreach (Behaviour b in now)
                if (!b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    object r = Invoke(b, "Start", null);
                    if (r is IEnumerator e) ((MonoBehaviour)b).StartCoroutine(e);
                }
            // FixedUpdate is called once per frame here. Unity calls it on its fixed timestep,
            // which can mean no calls or several in one frame.
            Each(now, "FixedUpdate");
            Each(now, "Update");
            foreach (Behaviour b in now)
                if (b is MonoBehaviour mb)
                    foreach (Coroutine c in mb.coroutines.ToArray())
                        if (!c.done && Ready(c)) Step(c);
            Each(now, "LateUpdate");
            Each(now, "OnGUI");
            foreach (KeyValuePair<float, Object> d in destroyQueue.Where(d => d.Key <= Time.time).ToArray())
            {
                destroyQueue.Remove(d);
                if (d.Value) d.Value.DestroyNow();
            }
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void Each(Behaviour[] list, string message)
        {
            foreach (Behaviour b in list)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, message, null);
        }

        // Sends a message to every live behaviour that has the method (OnApplicationQuit and the like).
        internal static void Call(string message)
        {
            foreach (Behaviour b in behaviours.ToArray()) if (!b.destroyed) Call(b, message, null);
        }

        static MethodInfo Find(Type type, string name, bool withArgument)
        {
            string key = type.FullName + ":" + name + ":" + withArgument;
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (withArgument ? 1 : 0));
            return methods[key] = m;
        }

        // Calls a message method by name, as Unity does, with or without its one argument; false when there is none.
        internal static bool Call(Component target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, true);
            if (m == null || (value == null && Find(target.GetType(), name, false) != null)) m = Find(target.GetType(), name, false);
            if (m == null) return false;
            object r = Run(target, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            if (r is IEnumerator e && target is MonoBehaviour mb && name != "Start") mb.StartCoroutine(e);
            return true;
        }
        internal static object Invoke(Component target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, value != null) ?? Find(target.GetType(), name, value == null);
            return m == null ? null : Run(target, m, m.GetParameters().Length == 1 ? new[] { value } : null);
        }
        static object Run(Component target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception thrown by a script and carries on with the next one.
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static bool Ready(Coroutine c)
        {
            object w = c.waitingFor;
            if (w is Coroutine inner) return inner.done;
            if (w is WWW www) return www.isDone;
            if (w is CustomYieldInstruction y) return !y.keepWaiting;
            if (w is AsyncOperation op) return op.isDone;
            // Any other yield, null included, waits for a later frame's pass after Update. Unity
            // resumes an end-of-frame wait within the same frame.
            return Time.frameCount >= c.resumeFrame && Time.time >= c.resumeAt;
        }

        // Runs a coroutine until its next yield; a yielded IEnumerator runs nested, first step at once.
        internal static void Step(Coroutine c)
        {
            c.waitingFor = null;
            while (c.stack.Count > 0)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); more = false; c.stack.Clear(); }
                if (!more) { c.stack.TryPop(out _); continue; }
                object y = e.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitingFor = y;
                c.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                c.resumeFrame = Time.frameCount + 1;
                return;
            }
            c.done = true;
            c.owner.coroutines.Remove(c);
        }
    }
}
