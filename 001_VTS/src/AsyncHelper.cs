using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Awaitable waits: for some seconds, or until the next frame.
/// </summary>
public class AsyncHelper : SingletonMonoBehaviour<AsyncHelper>
{
    private readonly List<TaskCompletionSource<bool>> waitingForNextFrame = new List<TaskCompletionSource<bool>>();

    private void Awake()
    {
        InitializeSingleton(this);
    }

    public static Task WaitSecondsAsync(float seconds)
    {
        return Task.Delay(Mathf.Max(0, (int)(seconds * 1000f)));
    }

    public Task WaitOneFrameAsync()
    {
        TaskCompletionSource<bool> wait = new TaskCompletionSource<bool>();
        lock (waitingForNextFrame)
        {
            waitingForNextFrame.Add(wait);
        }
        return wait.Task;
    }

    private void Update()
    {
        List<TaskCompletionSource<bool>> done;
        lock (waitingForNextFrame)
        {
            done = new List<TaskCompletionSource<bool>>(waitingForNextFrame);
            waitingForNextFrame.Clear();
        }
        foreach (TaskCompletionSource<bool> wait in done)
        {
            wait.TrySetResult(true);
        }
    }
}
