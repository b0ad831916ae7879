// Stand-in for the phone's main thread: one thread runs all posted work in order, and is the app's
// dispatcher. It counts what a command starts (posted work, async void handlers, delayed dispatches and
// HTTP requests in flight), so WaitIdle returns once all of it has ended.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace Phone;

sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    static int s_requests;
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    readonly Action<Exception> _onError;
    int _busy;

    static UiThread() => DiagnosticListener.AllListeners.Subscribe(new HttpRequests());

    public UiThread(Action<Exception> onError)
    {
        _onError = onError;
        _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            try { work(); }
            catch (Exception ex) { _onError(ex); }
            finally { Interlocked.Decrement(ref _busy); }
        }
    }

    public void Run(Action work)
    {
        Post(_ => work(), null);
        WaitIdle();
    }

    public void WaitIdle()
    {
        var limit = Stopwatch.StartNew();
        for (int quiet = 0; quiet < 3 && limit.Elapsed < TimeSpan.FromMinutes(2);)
        {
            Thread.Sleep(10);
            quiet = Volatile.Read(ref _busy) == 0 && Volatile.Read(ref s_requests) == 0 ? quiet + 1 : 0;
        }
    }

    public void Stop() => _queue.CompleteAdding();

    public override void Post(SendOrPostCallback d, object state)
    {
        Interlocked.Increment(ref _busy);
        if (_queue.IsAddingCompleted || !_queue.TryAdd(() => d(state)))
            Interlocked.Decrement(ref _busy);
    }

    public override SynchronizationContext CreateCopy() => this;

    public override void OperationStarted() => Interlocked.Increment(ref _busy);

    public override void OperationCompleted() => Interlocked.Decrement(ref _busy);

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        OperationStarted();
        Task.Delay(delay).ContinueWith(_ => { Dispatch(action); OperationCompleted(); });
        return true;
    }

    /// <summary>
    /// Creating a timer throws here, unlike MAUI, whose dispatchers return a working
    /// IDispatcherTimer.
    /// </summary>
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The stand-in phone has no dispatcher timers.");

    /// <summary>
    /// Every thread gets this dispatcher here, unlike MAUI, where a thread with no dispatcher gets
    /// null.
    /// </summary>
    public IDispatcher GetForCurrentThread() => this;

    sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name is "System.Net.Http.Request" or "System.Net.Http.Response");
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref s_requests);
            else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref s_requests);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
