// 替身（stand-in）：BepInEx 的 ThreadingHelper（主线程派发）。不是真品，只有本插件调用到的成员。
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using BepInEx.Logging;

namespace BepInEx
{
    public static class ThreadingHelper
    {
        private static readonly MainThreadQueue Queue = new MainThreadQueue();

        // 排队的调用在帧循环里由 RunQueuedInvokes 执行。
        public static ISynchronizeInvoke SynchronizingObject => Queue;

        // 宿主或引擎替身的帧循环每帧调用一次：在调用线程上执行此前排队的全部调用，该线程随即视为主线程。
        public static int RunQueuedInvokes() => Queue.Drain();

        private sealed class MainThreadQueue : ISynchronizeInvoke
        {
            private readonly object _lock = new object();
            private readonly Queue<QueuedCall> _calls = new Queue<QueuedCall>();
            private int _mainThreadId = Environment.CurrentManagedThreadId;

            public bool InvokeRequired => Environment.CurrentManagedThreadId != _mainThreadId;

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                // Every call is queued, even one made on the main thread, so it runs only at the
                // next Drain; BepInEx runs it at once in that case and marks the result as
                // completed synchronously.
                var call = new QueuedCall(method, args);
                lock (_lock) _calls.Enqueue(call);
                return call;
            }

            public object EndInvoke(IAsyncResult result)
            {
                var call = (QueuedCall)result;
                call.AsyncWaitHandle.WaitOne();
                if (call.Error != null) throw call.Error;
                return call.Result;
            }

            public object Invoke(Delegate method, object[] args)
            {
                if (!InvokeRequired) return method.DynamicInvoke(args);
                return EndInvoke(BeginInvoke(method, args));
            }

            public int Drain()
            {
                // The main thread is whichever thread last drained the queue, and InvokeRequired
                // follows it; in BepInEx it is Unity's main thread, where the helper's Update runs
                // the queued work each frame.
                _mainThreadId = Environment.CurrentManagedThreadId;
                int count = 0;
                while (true)
                {
                    QueuedCall call;
                    lock (_lock)
                    {
                        if (_calls.Count == 0) return count;
                        call = _calls.Dequeue();
                    }
                    call.Run();
                    count++;
                }
            }
        }

        private sealed class QueuedCall : IAsyncResult
        {
            private static readonly ManualLogSource Log = Logger.CreateLogSource("ThreadingHelper");
            private readonly Delegate _method;
            private readonly object[] _args;
            private readonly ManualResetEvent _done = new ManualResetEvent(false);

            public QueuedCall(Delegate method, object[] args)
            {
                _method = method;
                _args = args;
            }

            public object Result { get; private set; }

            public Exception Error { get; private set; }

            public object AsyncState => null;

            public WaitHandle AsyncWaitHandle => _done;

            public bool CompletedSynchronously => false;

            public bool IsCompleted { get; private set; }

            public void Run()
            {
                try
                {
                    Result = _method.DynamicInvoke(_args);
                }
                catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                {
                    Error = e.InnerException;
                    Log.LogError(Error);
                }
                catch (Exception e)
                {
                    Error = e;
                    Log.LogError(e);
                }
                IsCompleted = true;
                _done.Set();
            }
        }
    }
}
