// Stand-in for the MAUI platform: the UI thread. One thread runs every posted callback in order;
// it is the app's SynchronizationContext and its IDispatcher, as the phone's main thread would be.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

public sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();
    private readonly Thread _thread;

    /// <summary>Exceptions that escaped a callback (an async void handler's crash, for one).</summary>
    public ConcurrentQueue<Exception> Errors { get; } = new();

    public UiLoop(System.Globalization.CultureInfo culture)
    {
        _thread = new Thread(() =>
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception ex) { Errors.Enqueue(ex); Console.Error.WriteLine("[UI] " + ex); }
            }
        }) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (!IsDispatchRequired) { d(state); return; }
        Invoke(() => d(state)).GetAwaiter().GetResult();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the function on the UI thread and gives its result.</summary>
    public Task<T> Invoke<T>(Func<T> func)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ =>
        {
            try { tcs.SetResult(func()); }
            catch (Exception ex) { tcs.SetException(ex); }
        }, null);
        return tcs.Task;
    }

    public Task Invoke(Action action) => Invoke(() => { action(); return true; });

    // IDispatcher
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;
    public bool Dispatch(Action action) { Post(_ => action(), null); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    // IDispatcherProvider: the app has a single UI thread.
    public IDispatcher? GetForCurrentThread() => this;

    private sealed class UiTimer(UiLoop loop) : IDispatcherTimer
    {
        private Timer? _timer;
        public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(16);
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            if (_timer != null) return;
            _timer = new Timer(_ => loop.Dispatch(() =>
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
}
