// Stand-in for Unity's engine: Component, Behaviour and MonoBehaviour with Unity's lifecycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string t) { return owner.CompareTag(t); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(string type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            if (!(this is Transform)) owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken, started, enabledNow;
        bool enabledValue = true;
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (owner != null && owner.activeInHierarchy) { if (value) Enable(); else Disable(); }
            }
        }
        public bool isActiveAndEnabled { get { return enabledNow; } }

        internal void Activated()
        {
            if (!awoken)
            {
                awoken = true;
                Player.Add(this);
                if (this is MonoBehaviour) Player.Call(this, "Awake", null);
            }
            if (enabledValue && !destroyed && owner.activeInHierarchy) Enable();
        }
        internal void Deactivated()
        {
            if (enabledNow) Disable();
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
        void Enable()
        {
            if (enabledNow) return;
            enabledNow = true;
            if (this is MonoBehaviour) Player.Call(this, "OnEnable", null);
        }
        void Disable()
        {
            if (!enabledNow) return;
            enabledNow = false;
            if (this is MonoBehaviour) Player.Call(this, "OnDisable", null);
        }
        internal override void DestroyNow()
        {
            Deactivated();
            if (awoken && this is MonoBehaviour) Player.Call(this, "OnDestroy", null);
            base.DestroyNow();
        }
    }

    public class YieldInstruction { }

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

    // A running coroutine: a stack of enumerators, the innermost on top.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator routine;
        internal float resumeAt;
        internal int resumeFrame;
        internal object waitingFor;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        public bool useGUILayout = true;

        /// <summary>
        /// Starts the routine even when the game object is inactive; Unity refuses there and logs
        /// an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            Player.Step(c);
            return c;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            return StartCoroutine((IEnumerator)Player.Invoke(this, methodName, value));
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }
        public void StopCoroutine(IEnumerator routine) { StopCoroutine(coroutines.Find(c => c.routine == routine)); }
        /// <summary>
        /// Stops every running coroutine of this behaviour whose enumerator type name starts with
        /// the method name in angle brackets, however it was started; Unity stops only those
        /// started through the string overload.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.routine.GetType().Name.StartsWith("<" + methodName + ">")) StopCoroutine(c);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) StopCoroutine(c);
        }
    }
}
