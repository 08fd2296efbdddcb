// Stand-in for the engine's MonoBehaviour (UnityEngine): coroutines, Invoke/InvokeRepeating by method name and
// print. The lifecycle messages are called by EngineHost's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1) ?? Messages.Find(GetType(), methodName, 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return StartCoroutine((IEnumerator)m.Invoke(this, args), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, methodName);
            EngineHost.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in EngineHost.coroutines)
            {
                if (co.owner == this && co.Root == routine)
                {
                    co.done = true;
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in EngineHost.coroutines)
            {
                if (co.owner == this && co.methodName == methodName)
                {
                    co.done = true;
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in EngineHost.coroutines)
            {
                if (ReferenceEquals(co.owner, this))
                {
                    co.done = true;
                }
            }
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineHost.invokes.Add(new EngineHost.Invocation
            {
                owner = this,
                method = methodName,
                at = Time.time + Math.Max(0f, time),
                repeat = repeatRate
            });
        }

        public void CancelInvoke()
        {
            foreach (EngineHost.Invocation i in EngineHost.invokes)
            {
                if (ReferenceEquals(i.owner, this))
                {
                    i.cancelled = true;
                }
            }
        }

        public void CancelInvoke(string methodName)
        {
            foreach (EngineHost.Invocation i in EngineHost.invokes)
            {
                if (ReferenceEquals(i.owner, this) && i.method == methodName)
                {
                    i.cancelled = true;
                }
            }
        }

        public bool IsInvoking()
        {
            foreach (EngineHost.Invocation i in EngineHost.invokes)
            {
                if (ReferenceEquals(i.owner, this) && !i.cancelled)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsInvoking(string methodName)
        {
            foreach (EngineHost.Invocation i in EngineHost.invokes)
            {
                if (ReferenceEquals(i.owner, this) && !i.cancelled && i.method == methodName)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public partial class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            SceneFill.FillValues(so);
            so.CallMessage("Awake");
            so.CallMessage("OnEnable");
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in a.GetTypes())
                {
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        return CreateInstance(t);
                    }
                }
            }
            return null;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal void CallMessage(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try
                    {
                        m.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, this);
                    }
                    return;
                }
            }
        }

        internal override void DestroyNow()
        {
            if (!destroyed)
            {
                CallMessage("OnDisable");
                CallMessage("OnDestroy");
            }
            base.DestroyNow();
        }
    }
}
