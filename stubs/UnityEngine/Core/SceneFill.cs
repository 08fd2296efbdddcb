// Stand-in only: what the engine's scene deserialisation gives a new component, and Instantiate's field copy.
// Serialized fields = public or [SerializeField], not static/const/readonly, not [NonSerialized].
// On AddComponent, null serialized fields get: UnityEvent → new, List/array → empty, string → "", [Serializable]
// class → new (its fields filled too, depth 7). A field typed as one of the project's own components gets the live
// object of that type, else a new blank one on a new GameObject. A GameObject or other component field (engine or
// outside package) gets a new blank scene object. "Own" = not in a stand-in vendor namespace (VendorRoots).
// When the start later adds the real component of a type that got a blank, the blank gives way (TakeBlanks/Relink).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SceneFill
    {
        static readonly string[] VendorRoots =
        {
            "UnityEngine", "Unity", "TMPro", "Lean", "Live2D", "Mirror", "Steamworks", "TwitchLib", "Rewired", "DG",
            "EnhancedUI", "TouchScript", "LeTai", "Michsky", "Febucci", "IngameDebugConsole", "kleberswf", "ByteSheep",
            "VirtualEscapes", "Fenderrio", "Nobi", "EditorCools", "Klak", "TelepathyVTS", "UnityRawInput", "OpenSee"
        };

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> creating = new HashSet<Type>();
        static int depth;

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] found))
                {
                    return found;
                }
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject)
                    && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                {
                    int at = 0;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false))
                        {
                            list.Insert(at++, f);
                        }
                    }
                }
                found = list.ToArray();
                fieldCache[type] = found;
                return found;
            }
        }

        internal static bool IsVendor(Type type)
        {
            string ns = type.Namespace;
            if (string.IsNullOrEmpty(ns))
            {
                return false;
            }
            foreach (string root in VendorRoots)
            {
                if (ns == root || ns.StartsWith(root + ".", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
            && !t.IsGenericTypeDefinition && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;

        internal static void Fill(Component c) => FillObject(c, true);

        internal static void FillValues(object target) => FillObject(target, false);

        static void FillObject(object target, bool references)
        {
            if (depth > 7)
            {
                return;
            }
            depth++;
            try
            {
                foreach (FieldInfo f in SerializedFields(target.GetType()))
                {
                    if (f.FieldType.IsValueType || f.GetValue(target) != null)
                    {
                        continue;
                    }
                    object value = NewValue(f.FieldType, references, f.Name);
                    if (value != null)
                    {
                        f.SetValue(target, value);
                    }
                }
            }
            finally
            {
                depth--;
            }
        }

        static object NewValue(Type t, bool references, string fieldName)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(t);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract)
            {
                return Activator.CreateInstance(t, true);
            }
            if (IsSerializableClass(t))
            {
                object value;
                try
                {
                    value = Activator.CreateInstance(t, true);
                }
                catch (Exception)
                {
                    return null;
                }
                FillObject(value, references);
                return value;
            }
            if (!references || !typeof(Object).IsAssignableFrom(t) || t.IsGenericTypeDefinition)
            {
                return null;
            }
            if (t == typeof(GameObject))
            {
                return new GameObject(fieldName);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
            {
                return creating.Contains(t) ? null : Creating(t, () => ScriptableObject.CreateInstance(t));
            }
            if (!typeof(Component).IsAssignableFrom(t))
            {
                return null;
            }
            if (t == typeof(Component) || t == typeof(Transform))
            {
                return new GameObject(fieldName).transform;
            }
            if (!IsVendor(t) && !HeldMany.Contains(t))
            {
                Object live = Object.FindObjectOfType(t, true);
                if (live != null)
                {
                    return live;
                }
            }
            if (t.IsAbstract || creating.Contains(t) || depth > 4)
            {
                return null;
            }
            if (IsVendor(t))
            {
                return Creating(t, () => new GameObject(t.Name).AddComponent(t));
            }
            // One of the project's components: it wakes (Awake, OnEnable) at the next frame, as a scene object does once
            // the scene has loaded, unless the start adds the real one first.
            GameObject holder = new GameObject(t.Name);
            holder.SetActive(false);
            object blank = Creating(t, () => holder.AddComponent(t));
            if (blank is Component made)
            {
                blanks.Add(made);
                sleeping.Add(holder);
            }
            return blank;
        }

        static readonly List<GameObject> sleeping = new List<GameObject>();

        internal static void WakeBlanks()
        {
            GameObject[] waking = sleeping.ToArray();
            sleeping.Clear();
            blanks.Clear(); // awake, they are the scene's objects: a component added later no longer takes their place
            foreach (GameObject holder in waking)
            {
                if (!holder.destroyed)
                {
                    holder.SetActive(true);
                }
            }
        }

        // A blank stand-in of one of the project's components gives way when the start adds the real one: the blank
        // is destroyed and the references to it are pointed at the new component, as if the scene had linked them.
        static readonly List<Component> blanks = new List<Component>();

        // Types the scene holds many of, each field linked to its own (the start names them): a field gets a blank of
        // its own, and a real one that the start adds takes no blank's place.
        internal static readonly HashSet<Type> HeldMany = new HashSet<Type>();

        internal static List<Component> TakeBlanks(Type t)
        {
            if (HeldMany.Contains(t))
            {
                return null;
            }
            List<Component> taken = blanks.FindAll(b => b.GetType() == t && !b.destroyed);
            blanks.RemoveAll(b => b.destroyed || b.GetType() == t);
            foreach (Component b in taken)
            {
                // A blank was never in the scene: it leaves without OnDisable/OnDestroy (which could save its empty state).
                b.awoken = b.enableCalled = false;
                b.gameObject.DestroyNow();
            }
            return taken;
        }

        internal static void Relink(List<Component> old, Component replacement)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                foreach (Component c in go.components)
                {
                    foreach (FieldInfo f in SerializedFields(c.GetType()))
                    {
                        if (f.FieldType.IsInstanceOfType(replacement) && f.GetValue(c) is Component v && old.Exists(b => ReferenceEquals(b, v)))
                        {
                            f.SetValue(c, replacement);
                        }
                    }
                }
            }
        }

        internal static void ClearBlanks()
        {
            blanks.Clear();
            sleeping.Clear();
        }

        static object Creating(Type t, Func<object> make)
        {
            creating.Add(t);
            try
            {
                return make();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Scene fill: could not create " + t.Name + ": " + e.Message);
                return null;
            }
            finally
            {
                creating.Remove(t);
            }
        }
    }

    // Instantiate's copy of serialized fields: references into the cloned hierarchy point to the clones, lists,
    // arrays and [Serializable] classes are copied, other references are shared.
    internal static class ObjectCopier
    {
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SceneFill.SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array when depth < 8:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    }
                    return copy;
                case IList list when depth < 8 && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map, depth + 1));
                    }
                    return newList;
                case UnityEventBase ev:
                    return ev.Copy();
            }
            Type t = value.GetType();
            if (depth < 8 && (SceneFill.IsSerializableClass(t) || t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false)))
            {
                object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
                foreach (FieldInfo f in SceneFill.SerializedFields(t))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                }
                return copy;
            }
            return value;
        }
    }
}
