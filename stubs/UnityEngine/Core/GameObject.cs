// Stand-in for the engine's GameObject (UnityEngine): component list, AddComponent (runs Awake/OnEnable),
// GetComponent(s) (+InChildren/InParent), SetActive with OnEnable/OnDisable, Find, tags and layers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            tag = "Untagged";
            var t = (Transform)CreateComponent(typeof(Transform));
            t.SetParentRaw(null);
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public string tag { get; set; }
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        internal void SetActiveRaw(bool value) => active = value;

        public void SetActive(bool value)
        {
            if (value == active || destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                PropagateActive(value);
            }
        }

        internal void PropagateActive(bool nowActive)
        {
            foreach (Component c in components.ToArray())
            {
                if (destroyed || activeInHierarchy != nowActive)
                {
                    break;
                }
                if (nowActive)
                {
                    c.RunAwake();
                    c.RunEnable();
                }
                else
                {
                    c.RunDisable();
                    (c as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    child.gameObject.PropagateActive(nowActive);
                }
            }
        }

        internal void ActivateCreated()
        {
            if (activeInHierarchy)
            {
                PropagateActive(true);
            }
        }

        // --- components ---

        internal Component CreateComponent(Type type)
        {
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.gameObject = this;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null)
            {
                throw new ArgumentException("Component " + type + " has no parameterless constructor");
            }
            try
            {
                ctor.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            components.Add(c);
            EngineHost.Track(c);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    ReplaceTransform();
                }
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && GetComponent(r) == null && r != type)
                    {
                        AddComponent(r);
                    }
                }
            }
            return CreateComponent(type);
        }

        void ReplaceTransform()
        {
            Transform old = transform;
            RemoveRef(components, old);
            var rt = (RectTransform)CreateComponent(typeof(RectTransform));
            RemoveRef(components, rt);
            components.Insert(0, rt);
            rt.TakeOver(old);
            old.Unregister();
        }

        public Component AddComponent(Type componentType)
        {
            if (destroyed)
            {
                return null;
            }
            bool isTransform = typeof(Transform).IsAssignableFrom(componentType);
            List<Component> blanks = isTransform || SceneFill.IsVendor(componentType) ? null : SceneFill.TakeBlanks(componentType);
            Component c = AddComponentRaw(componentType);
            if (!isTransform)
            {
                SceneFill.Fill(c);
                if (blanks?.Count > 0)
                {
                    SceneFill.Relink(blanks, c);
                }
                if (activeInHierarchy)
                {
                    c.RunAwake();
                    c.RunEnable();
                }
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal void RemoveComponent(Component c) => RemoveRef(components, c);

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(components.OfType<T>());
        }

        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            results.AddRange(GetComponents(type));
        }

        internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    yield return t.gameObject;
                }
            }
        }

        // The engine always searches the object it is called on, and its children by their own active state below it
        // (GetComponentInChildren and GetComponentsInChildren alike).
        IEnumerable<GameObject> SelfAndActiveBelow(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    foreach (GameObject g in child.gameObject.SelfAndActiveBelow(includeInactive))
                    {
                        yield return g;
                    }
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) =>
            SelfAndActiveBelow(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            SelfAndActiveBelow(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            SelfAndActiveBelow(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            SelfAndActiveBelow(includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) =>
            SelfAndAncestors(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive) =>
            SelfAndAncestors(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) =>
            SelfAndAncestors(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) =>
            SelfAndAncestors(includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                received |= Messages.Send(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // --- destruction ---

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            DestroyTree();
            transform.SetParentRaw(null);
            RemoveRef(Transform.roots, transform);
        }

        void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
                child.gameObject.Unregister();
                RemoveRef(all, child.gameObject);
            }
            foreach (Component c in components.ToArray())
            {
                c.DestroyComponent();
            }
            Unregister();
            RemoveRef(all, this);
        }

        // --- static find ---

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (Transform root in Transform.roots.ToArray())
                {
                    if (root.name != first || !root.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    Transform found = slash < 0 ? root : root.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            return all.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject FindGameObjectWithTag(string tag) =>
            all.FirstOrDefault(g => !g.destroyed && g.tag == tag && g.activeInHierarchy);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            all.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
    }
}
