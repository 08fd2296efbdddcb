/*
 * Lets code await a UnityWebRequestAsyncOperation directly: the GetAwaiter extension wraps the
 * operation in an awaiter, which resumes the awaiting method when the operation's completed event
 * fires.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

public struct UnityWebRequestAwaiter: INotifyCompletion
{
    private UnityWebRequestAsyncOperation asyncOp;
    private Action continuation;

    public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOp)
    {
        this.asyncOp = asyncOp;
        continuation = null;
    }

    public bool IsCompleted { get { return asyncOp.isDone; } }

    public void GetResult() { }

    /// <summary>
    /// The await machinery calls this only when IsCompleted is false. GetResult returns nothing, so
    /// the caller reads results from the request itself.
    /// </summary>
    public void OnCompleted(Action continuation)
    {
        this.continuation = continuation;
        asyncOp.completed += OnRequestCompleted;
    }

    private void OnRequestCompleted(UnityEngine.AsyncOperation obj)
    {
        continuation?.Invoke();
    }
}
public static class ExtensionMethods
{
    public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOp)
    {
        return new UnityWebRequestAwaiter(asyncOp);
    }
}
