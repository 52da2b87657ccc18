// Stand-in for the phone's main (UI) thread: one loop that runs posted work in order, with a SynchronizationContext
// so that awaits in the app come back to it, and the dispatcher and timers that MAUI asks for.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Phone;

public class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    // Timer ticks are background work: they do not keep the phone from settling.
    private readonly BlockingCollection<(Action action, bool background)> queue = new();
    public Thread Thread { get; private set; }

    // Runs before each piece of work and before waiting (the phone gives new pages their handlers there).
    public Action AfterEach;

    // Async void methods of the app still running; the phone settles once they end, unless they wait for the user.
    private int operations;
    public Func<bool> WaitsForUser = () => false;

    public override void OperationStarted() => Interlocked.Increment(ref operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    public void Attach()
    {
        Thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Add((() => d(state), false));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Thread.CurrentThread == Thread) d(state);
        else
        {
            using var done = new ManualResetEventSlim();
            queue.Add((() => { try { d(state); } finally { done.Set(); } }, false));
            done.Wait();
        }
    }

    public override SynchronizationContext CreateCopy() => this;

    // Runs posted work until no foreground work has come for the quiet time, or until the limit.
    public void Pump(TimeSpan quiet, TimeSpan limit)
    {
        var end = DateTime.UtcNow + limit;
        var quietEnd = DateTime.UtcNow + quiet;
        while (true)
        {
            AfterEach?.Invoke();
            var left = (quietEnd < end ? quietEnd : end) - DateTime.UtcNow;
            if (left <= TimeSpan.Zero || !queue.TryTake(out var work, left))
            {
                if (DateTime.UtcNow >= end || operations == 0 || WaitsForUser()) return;
                quietEnd = DateTime.UtcNow + quiet;
                continue;
            }
            work.action();
            if (!work.background) quietEnd = DateTime.UtcNow + quiet;
        }
    }

    public void Settle() => Pump(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(20));

    public void Wait(TimeSpan time) => Pump(time, time);

    public bool IsDispatchRequired => Thread.CurrentThread != Thread;

    public bool Dispatch(Action action)
    {
        queue.Add((action, false));
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => queue.Add((action, false)));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    public IDispatcher GetForCurrentThread() => this;

    private class Timer(UiThread thread) : IDispatcherTimer
    {
        private System.Threading.Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new System.Threading.Timer(_ => thread.queue.Add((() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }, true)), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
