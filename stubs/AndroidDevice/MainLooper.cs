// Part of the device that plays an Android phone: the app's main thread (Android's main looper). It
// runs one piece of work at a time from its queue, and is the thread's SynchronizationContext, so
// awaits on the main thread come back to it. It counts what is queued or running and the async
// void methods still running (OperationStarted/OperationCompleted), for the idle check.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AndroidDevice
{
    public sealed class MainLooper : SynchronizationContext, IDisposable
    {
        private readonly object _gate = new object();
        private readonly Queue<(SendOrPostCallback Callback, object State)> _queue = new Queue<(SendOrPostCallback, object)>();
        private readonly Thread _thread;
        private bool _stopping;
        private bool _running;
        private int _asyncOperations;

        public MainLooper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>
        /// An exception that escaped a piece of main-thread work (on a phone, the app would crash).
        /// </summary>
        public event Action<Exception> UnhandledException;

        /// <summary>
        /// Run on the main thread after each piece of work (the platform catches up with the pages).
        /// </summary>
        public Action AfterEachItem { get; set; }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>
        /// True while work is queued or running.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (_gate)
                    return _running || _queue.Count > 0;
            }
        }

        /// <summary>
        /// Async void methods started on the main thread that have not finished.
        /// </summary>
        public int AsyncOperations => Volatile.Read(ref _asyncOperations);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_gate)
            {
                if (_stopping)
                    return;
                _queue.Enqueue((d, state));
                Monitor.Pulse(_gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                lock (_gate)
                {
                    if (_stopping)
                        throw new ObjectDisposedException(nameof(MainLooper), "The phone was switched off.");
                    _queue.Enqueue((s =>
                    {
                        try
                        {
                            d(s);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    }, state));
                    Monitor.Pulse(_gate);
                }
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _asyncOperations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _asyncOperations);

        /// <summary>
        /// Runs the function on the main thread and returns its result (inline when already there).
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            var result = default(T);
            Send(state => result = function(), null);
            return result;
        }

        public void Invoke(Action action)
        {
            Send(state => action(), null);
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback Callback, object State) item;
                lock (_gate)
                {
                    while (_queue.Count == 0 && !_stopping)
                        Monitor.Wait(_gate);
                    if (_stopping)
                        return;
                    item = _queue.Dequeue();
                    _running = true;
                }

                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }

                try
                {
                    AfterEachItem?.Invoke();
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    lock (_gate)
                        _running = false;
                }
            }
        }

        /// <summary>
        /// Stops the thread; what is still queued is dropped.
        /// </summary>
        public void Dispose()
        {
            lock (_gate)
            {
                _stopping = true;
                _queue.Clear();
                Monitor.PulseAll(_gate);
            }
        }
    }
}
