// Stand-in for Android's Looper/Handler (the main thread and the web view's bridge thread) and for MAUI's Android dispatcher on it.
#nullable enable
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace StandIn;

/// <summary>A thread that runs posted work in order, as an Android Looper thread does.</summary>
internal sealed class Looper : IDisposable
{
    readonly BlockingCollection<Action> _queue = [];
    readonly Thread _thread;
    int _running;
    int _pendingOperations;
    long _lastBusy = Environment.TickCount64;

    readonly bool _synchronizationContext;

    /// <summary>The main thread awaits back onto itself (a synchronization context); other looper threads do not.</summary>
    public Looper(string name, bool synchronizationContext)
    {
        _synchronizationContext = synchronizationContext;
        _thread = new Thread(Loop) { Name = name, IsBackground = true };
        _thread.Start();
    }

    public bool IsCurrentThread => Thread.CurrentThread == _thread;

    /// <summary>Queues the action; once the thread has ended (its process is gone) the action is dropped.</summary>
    public void Post(Action action)
    {
        Touch();
        try { _queue.TryAdd(action); }
        catch (InvalidOperationException) { }
    }

    public void PostDelayed(TimeSpan delay, Action action) => Task.Delay(delay).ContinueWith(_ => Post(action));

    /// <summary>Work of the device that has not finished yet (a page load, a bridge call): the device is not idle.</summary>
    public void BeginOperation() { Interlocked.Increment(ref _pendingOperations); Touch(); }
    public void EndOperation() { Interlocked.Decrement(ref _pendingOperations); Touch(); }

    void Touch() => Interlocked.Exchange(ref _lastBusy, Environment.TickCount64);

    void Loop()
    {
        if (_synchronizationContext) SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            Interlocked.Exchange(ref _running, 1);
            try { action(); }
            catch (Exception e) { DeviceState.Log($"FATAL EXCEPTION: {_thread.Name}: {e.GetType().FullName}: {e.Message}"); DeviceState.Log(e.StackTrace ?? ""); }
            finally { Interlocked.Exchange(ref _running, 0); Touch(); }
        }
    }

    /// <summary>Runs the action on this thread and waits for it.</summary>
    public void Run(Action action)
    {
        if (IsCurrentThread) { action(); return; }
        using var done = new ManualResetEventSlim();
        Post(() => { try { action(); } finally { done.Set(); } });
        done.Wait();
    }

    /// <summary>Returns when nothing has run or been pending for the settle time (or at the latest at the deadline, in Environment.TickCount64 ms).</summary>
    public void WaitIdle(TimeSpan settle, long deadline)
    {
        while (Environment.TickCount64 < deadline && !_queue.IsAddingCompleted)
        {
            var busy = _queue.Count > 0 || Volatile.Read(ref _running) == 1 || Volatile.Read(ref _pendingOperations) > 0;
            if (busy) Touch();
            else if (Environment.TickCount64 - Interlocked.Read(ref _lastBusy) >= settle.TotalMilliseconds) return;
            Thread.Sleep(10);
        }
    }

    public void Dispose() => _queue.CompleteAdding();
}

internal sealed class LooperSynchronizationContext(Looper looper) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => looper.Post(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) => looper.Run(() => d(state));
    public override SynchronizationContext CreateCopy() => this;
}

/// <summary>MAUI's dispatcher for the main thread: there is one only on the main thread, as on Android.</summary>
internal sealed class MainDispatcherProvider : IDispatcherProvider
{
    public IDispatcher? GetForCurrentThread() =>
        AndroidSystem.MainLooper is { IsCurrentThread: true } looper ? new LooperDispatcher(looper) : null;
}

internal sealed class LooperDispatcher(Looper looper) : IDispatcher
{
    public bool IsDispatchRequired => !looper.IsCurrentThread;
    public bool Dispatch(Action action) { looper.Post(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { looper.PostDelayed(delay, action); return true; }
    public IDispatcherTimer CreateTimer() => new LooperTimer(looper);
}

internal sealed class LooperTimer(Looper looper) : IDispatcherTimer
{
    Timer? _timer;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => _timer != null;
    public event EventHandler? Tick;

    public void Start()
    {
        Stop();
        _timer = new Timer(_ => looper.Post(() =>
        {
            if (_timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
