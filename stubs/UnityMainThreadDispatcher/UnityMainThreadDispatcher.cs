// Stand-in for UnityMainThreadDispatcher (runs work queued from other threads on the main thread):
// a small working replacement. Queued actions and coroutines run in the next Update.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UnityMainThreadDispatcher : MonoBehaviour
{
    private static UnityMainThreadDispatcher instance;
    private readonly Queue<Action> queue = new Queue<Action>();

    /// <summary>
    /// The live dispatcher; one is created if the scene has none.
    /// </summary>
    public static UnityMainThreadDispatcher Instance()
    {
        if (instance == null)
        {
            instance = FindFirstObjectByType<UnityMainThreadDispatcher>();
        }
        if (instance == null)
        {
            instance = new GameObject(nameof(UnityMainThreadDispatcher)).AddComponent<UnityMainThreadDispatcher>();
        }
        return instance;
    }

    public void Enqueue(Action action)
    {
        lock (queue)
        {
            queue.Enqueue(action);
        }
    }

    public void Enqueue(IEnumerator routine)
    {
        Enqueue(() => StartCoroutine(routine));
    }

    private void Update()
    {
        while (true)
        {
            Action next;
            lock (queue)
            {
                if (queue.Count == 0)
                {
                    return;
                }
                next = queue.Dequeue();
            }
            next();
        }
    }
}
