// Stand-in for the engine's Component and Behaviour (UnityEngine): the owning GameObject, forwarding of
// GetComponent*, enabled with OnEnable/OnDisable, and the engine's lifecycle messages found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, enableCalled;
        internal Action updateFn, lateUpdateFn, fixedUpdateFn;

        public GameObject gameObject
        {
            get => go;
            internal set => go = value;
        }

        public Transform transform => go?.transform;

        public override string name
        {
            get => go?.name;
            set
            {
                if (go != null)
                {
                    go.name = value;
                }
            }
        }

        public string tag
        {
            get => go.tag;
            set => go.tag = value;
        }

        public bool CompareTag(string tag) => go.tag == tag;

        internal virtual bool EnabledFlag => true;

        internal void RunAwake()
        {
            if (awoken || destroyed)
            {
                return;
            }
            awoken = true;
            Messages.Call(this, "Awake");
        }

        internal void RunEnable()
        {
            if (enableCalled || !EnabledFlag || destroyed || !awoken || go == null || !go.activeInHierarchy)
            {
                return;
            }
            enableCalled = true;
            Messages.Call(this, "OnEnable");
        }

        internal void RunDisable()
        {
            if (!enableCalled)
            {
                return;
            }
            enableCalled = false;
            Messages.Call(this, "OnDisable");
        }

        internal void DestroyComponent()
        {
            if (destroyed)
            {
                return;
            }
            RunDisable();
            if (this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
            }
            if (awoken)
            {
                Messages.Call(this, "OnDestroy");
            }
            if (!(this is Transform))
            {
                go?.RemoveComponent(this);
            }
            Unregister();
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                return;
            }
            DestroyComponent();
        }

        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(string type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => go.TryGetComponent(type, out component);
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public void GetComponents(Type type, List<Component> results) => go.GetComponents(type, results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => go.GetComponentInChildren(type);
        public Component GetComponentInChildren(Type type, bool includeInactive) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type) => go.GetComponentInParent(type);
        public Component GetComponentInParent(Type type, bool includeInactive) => go.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => go.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => go.GetComponentsInParent(includeInactive, results);
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => go.GetComponentsInParent(type, includeInactive);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
    }

    public partial class Behaviour : Component
    {
        internal bool enabledFlag = true;

        internal override bool EnabledFlag => enabledFlag;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (destroyed || go == null || !go.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    RunEnable();
                }
                else
                {
                    RunDisable();
                }
            }
        }

        public bool isActiveAndEnabled => enableCalled;
    }

    // Finds and calls the engine's messages (Awake, Update, OnDestroy, …) on any component, public or private.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name, args), out MethodInfo found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        break;
                    }
                }
                cache[(type, name, args)] = found;
                return found;
            }
        }

        internal static Action Bind(Component c, string name)
        {
            MethodInfo m = Find(c.GetType(), name, 0);
            if (m == null)
            {
                return null;
            }
            if (m.ReturnType == typeof(void))
            {
                return (Action)m.CreateDelegate(typeof(Action), c);
            }
            return () => Invoke(c, m, null);
        }

        internal static bool Call(Component c, string name, params object[] args)
        {
            MethodInfo m = Find(c.GetType(), name, args.Length);
            if (m == null)
            {
                return false;
            }
            Invoke(c, m, args.Length == 0 ? null : args);
            return true;
        }

        internal static bool Send(Component c, string name, object value)
        {
            MethodInfo m = Find(c.GetType(), name, 1);
            if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                Invoke(c, m, new[] { value });
                return true;
            }
            return Call(c, name);
        }

        internal static void Invoke(Component c, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(c, args);
                if (result is IEnumerator routine && c is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, c);
            }
        }
    }
}
