// Stand-in for Unity's engine: GameObject, its components, active state, tags, layers, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        internal bool wasActive;
        /// <summary>
        /// Any string is kept; Unity throws when a tag that is not defined in the project is
        /// assigned.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept; Unity accepts only layers 0 to 31 and reports an error otherwise.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            all.Add(this);
            Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            wasActive = true;
            foreach (Type t in types)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            activeSelfValue = value;
            RefreshActive();
        }
        /// <summary>
        /// Plain string comparison; Unity also reports an error when the tag is not defined in the
        /// project.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        // Fires Awake, OnEnable and OnDisable for every object below this one whose activeInHierarchy changed.
        internal static bool building;
        internal void RefreshActive()
        {
            if (building) return;
            bool now = activeInHierarchy;
            if (now != wasActive)
            {
                wasActive = now;
                foreach (Component c in components.ToArray())
                    if (c is Behaviour b)
                    {
                        if (now) b.Activated(); else b.Deactivated();
                    }
            }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.RefreshActive();
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) components[0] = transform.BecomeRect();
                return transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            InitSerialized(c);
            Attach(c);
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type needed in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            if (c is Behaviour b && activeInHierarchy) b.Activated();
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        static bool Live(Component c) { return !c.destroyed; }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => Live(c) && type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => Live(c) && c.GetType().Name == type); }
        public Component[] GetComponents(Type type) { return components.Where(c => Live(c) && type.IsInstanceOfType(c)).ToArray(); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        // The object searched from counts whatever its own state (the scripts search templates they have just
        // instantiated inactive); below it, inactive objects are left out unless asked for.
        IEnumerable<GameObject> SelfAndBelow(bool includeInactive, bool root = true)
        {
            if (!includeInactive && !root && !activeSelf) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject go in child.gameObject.SelfAndBelow(includeInactive, false)) yield return go;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return SelfAndBelow(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndBelow(includeInactive).SelectMany(go => go.GetComponents(typeof(T))).Cast<T>().ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent(typeof(T)) : null;
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    received |= Player.Call(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in all.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy).ToArray())
                {
                    Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// An undefined tag simply matches nothing here; Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            // Every shape but the sphere gets a BoxCollider; Unity gives Capsule and Cylinder a
            // CapsuleCollider and Plane and Quad a MeshCollider.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map, Transform parent)
        {
            GameObject copy = new GameObject(name);
            map[this] = copy;
            copy.activeSelfValue = activeSelfValue;
            copy.wasActive = false;
            copy.tag = tag;
            copy.layer = layer;
            if (transform is RectTransform) copy.components[0] = copy.transform.BecomeRect();
            map[transform] = copy.transform;
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components.Skip(1))
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in transform.children) child.gameObject.CloneHierarchy(map, copy.transform);
            return copy;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray().Reverse()) c.DestroyNow();
            base.DestroyNow();
            transform.SetParent(null, false);
            all.Remove(this);
        }
    }
}
