// Stand-in for the engine's coroutine types (UnityEngine): Coroutine, the yield instructions and AsyncOperation.
// EngineHost resumes a coroutine when what it yielded is satisfied; nested IEnumerators run in place.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator root;
        internal bool done;
        internal object waitingOn;
        internal int waitFrame;
        internal float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            root = routine;
            stack.Push(routine);
        }

        internal IEnumerator Root => root;

        internal enum Phase
        {
            Update,
            Fixed,
            EndOfFrame
        }

        internal bool Ready(Phase phase)
        {
            switch (waitingOn)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.Fixed;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= resumeAt;
                case Coroutine other:
                    return phase == Phase.Update && other.done;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                case CustomYieldInstruction custom:
                    return phase == Phase.Update && !custom.keepWaiting;
                default:
                    return phase == Phase.Update && Time.frameCount > waitFrame;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                if (owner is null || owner.destroyed)
                {
                    done = true;
                    return;
                }
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    done = true;
                    Debug.LogException(e, owner);
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = yielded;
                waitFrame = Time.frameCount;
                if (yielded is WaitForSeconds w)
                {
                    resumeAt = Time.time + w.seconds;
                }
                return;
            }
        }
    }

    public partial class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed partial class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                {
                    until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < until)
                {
                    return true;
                }
                until = -1f;
                return false;
            }
        }

        public override void Reset() => until = -1f;
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    // Stand-ins that run work for an AsyncOperation call Finish() when it is done (a worker thread may call it).
    public partial class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;
        bool allowActivation = true;
        bool finishPending;

        public bool isDone { get; private set; }

        public float progress { get; set; }

        public int priority { get; set; }

        public bool allowSceneActivation
        {
            get => allowActivation;
            set
            {
                allowActivation = value;
                if (value && finishPending)
                {
                    Finish();
                }
            }
        }

        public event Action<AsyncOperation> completed
        {
            add
            {
                bool doneNow;
                lock (this)
                {
                    doneNow = isDone;
                    if (!doneNow)
                    {
                        onCompleted += value;
                    }
                }
                if (doneNow)
                {
                    value?.Invoke(this);
                }
            }
            remove
            {
                lock (this)
                {
                    onCompleted -= value;
                }
            }
        }

        public void Finish()
        {
            if (isDone)
            {
                return;
            }
            if (!allowActivation)
            {
                progress = 0.9f;
                finishPending = true;
                return;
            }
            finishPending = false;
            progress = 1f;
            Action<AsyncOperation> handlers;
            lock (this)
            {
                isDone = true;
                handlers = onCompleted;
                onCompleted = null;
            }
            if (handlers != null)
            {
                EngineHost.OnMainThread(() => handlers(this));
            }
        }
    }

}
