// Stand-in for the engine's Object (UnityEngine): names, instance IDs, deferred Destroy, Instantiate (clones
// components and serialized fields), Find… over live objects, and "== null" once destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public partial class Object
    {
        static int nextId;
        internal static readonly Dictionary<int, Object> live = new Dictionary<int, Object>();
        internal static readonly object liveLock = new object();

        int instanceId;
        string objectName;
        internal bool destroyed;

        public Object()
        {
            instanceId = Interlocked.Increment(ref nextId);
            lock (liveLock)
            {
                live[instanceId] = this;
            }
        }

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn)
            {
                return xn && yn;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        // Object.Equals follows "==" (destroyed objects equal null), so the engine's own lists remove by reference.
        internal static void RemoveRef<T>(List<T> list, T item) where T : Object
        {
            int index = list.FindIndex(x => ReferenceEquals(x, item));
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }

        internal void Unregister()
        {
            destroyed = true;
            lock (liveLock)
            {
                live.Remove(instanceId);
            }
        }

        internal virtual void DestroyNow()
        {
            Unregister();
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineHost.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj) && !(obj is Transform))
            {
                obj.DestroyNow();
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        // --- Instantiate ---

        public static Object Instantiate(Object original) => CloneObject(original, null, false, null);

        public static Object Instantiate(Object original, Transform parent) => CloneObject(original, parent, false, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            CloneObject(original, parent, instantiateInWorldSpace, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            CloneObject(original, null, false, (position, rotation));

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            CloneObject(original, parent, false, (position, rotation));

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)CloneObject(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)CloneObject(original, null, false, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)CloneObject(original, parent, false, (position, rotation));

        static Object CloneObject(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject || original is Component)
            {
                GameObject source = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                GameObject copy = CloneHierarchy(source, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        ObjectCopier.CopyFields(c, pair.Value, map);
                    }
                }
                copy.name = source.name + "(Clone)";
                if (pose.HasValue)
                {
                    copy.transform.SetParent(parent, false);
                    copy.transform.SetPositionAndRotation(pose.Value.Item1, pose.Value.Item2);
                }
                else if (parent != null)
                {
                    copy.transform.SetParent(parent, worldStays);
                }
                copy.ActivateCreated();
                return original is GameObject ? copy : map[original];
            }
            Object clone;
            if (original is ScriptableObject so)
            {
                clone = ScriptableObject.CreateInstance(so.GetType());
                ObjectCopier.CopyFields(original, clone, new Dictionary<Object, Object>());
            }
            else
            {
                clone = (Object)original.MemberwiseClone();
                clone.instanceId = Interlocked.Increment(ref nextId);
                lock (liveLock)
                {
                    live[clone.instanceId] = clone;
                }
            }
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, true);
            map[source] = copy;
            copy.SetActiveRaw(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            foreach (Component c in source.components)
            {
                Component cc = c is Transform ? copy.transform : copy.AddComponentRaw(c.GetType());
                if (c is Transform && c is RectTransform && !(copy.transform is RectTransform))
                {
                    cc = copy.AddComponentRaw(typeof(RectTransform));
                }
                map[c] = cc;
                if (c is Behaviour b)
                {
                    ((Behaviour)cc).enabledFlag = b.enabledFlag;
                }
            }
            copy.transform.CopyLocalFrom(source.transform);
            foreach (Transform child in source.transform.children)
            {
                GameObject cg = CloneHierarchy(child.gameObject, map);
                cg.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        // --- Find ---

        internal static IEnumerable<Object> Search(Type type, bool includeInactive)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in GameObject.all.ToArray())
                {
                    if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                    {
                        continue;
                    }
                    foreach (Component c in go.components)
                    {
                        if (type.IsInstanceOfType(c) && !c.destroyed)
                        {
                            yield return c;
                        }
                    }
                }
                if (!type.IsInterface)
                {
                    yield break;
                }
            }
            Object[] all;
            lock (liveLock)
            {
                all = live.Values.ToArray();
            }
            foreach (Object o in all)
            {
                if (type.IsInstanceOfType(o) && !(o is Component) && !o.destroyed)
                {
                    if (!includeInactive && o is GameObject g && !g.activeInHierarchy)
                    {
                        continue;
                    }
                    yield return o;
                }
            }
        }

        public static T FindObjectOfType<T>() where T : Object => (T)Search(typeof(T), false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Search(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Search(type, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => Search(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Search(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Search(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Search(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Search(type, includeInactive).ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object =>
            FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type);
        public static Object FindFirstObjectByType(Type type, FindObjectsInactive inactive) =>
            FindObjectOfType(type, inactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object =>
            FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object FindAnyObjectByType(Type type) => FindObjectOfType(type);
        public static Object FindAnyObjectByType(Type type, FindObjectsInactive inactive) =>
            FindObjectOfType(type, inactive == FindObjectsInactive.Include);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Sort(FindObjectsOfType<T>(), sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object =>
            Sort(FindObjectsOfType<T>(inactive == FindObjectsInactive.Include), sortMode);
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) =>
            Sort(FindObjectsOfType(type), sortMode);
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode) =>
            Sort(FindObjectsOfType(type, inactive == FindObjectsInactive.Include), sortMode);

        static T[] Sort<T>(T[] found, FindObjectsSortMode mode) where T : Object
        {
            if (mode == FindObjectsSortMode.InstanceID)
            {
                Array.Sort(found, (a, b) => a.instanceId.CompareTo(b.instanceId));
            }
            return found;
        }
    }
}
