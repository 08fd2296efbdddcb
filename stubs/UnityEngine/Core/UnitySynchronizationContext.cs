// Stand-in for the engine's main-thread SynchronizationContext: what is posted to it (await continuations, Post)
// runs on the main thread once a frame, after Update and its coroutines. Work still queued when the run ends never runs.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        readonly Thread mainThread;

        internal UnitySynchronizationContext(Thread mainThread)
        {
            this.mainThread = mainThread;
        }

        public override void Post(SendOrPostCallback callback, object state) => queue.Enqueue((callback, state));

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (Thread.CurrentThread == mainThread)
            {
                callback(state);
                return;
            }
            using ManualResetEventSlim done = new ManualResetEventSlim();
            Post(s =>
            {
                try { callback(s); } finally { done.Set(); }
            }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs what was queued before this frame's turn; work it posts waits for the next frame.
        internal void ExecuteTasks()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
            {
                try
                {
                    work.callback(work.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
