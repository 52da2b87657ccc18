// Stand-in for the phone's main (UI) thread: one loop that runs posted work in order, with a SynchronizationContext
// so that awaits in the app come back to it, and the dispatcher and timers that MAUI asks for.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Phone;

public class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> queue = new();
    public Thread Thread { get; private set; }

    // Runs after each piece of work (the phone gives new pages their handlers there).
    public Action AfterEach;

    public void Attach()
    {
        Thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Thread.CurrentThread == Thread) d(state);
        else
        {
            using var done = new ManualResetEventSlim();
            queue.Add(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }
    }

    public override SynchronizationContext CreateCopy() => this;

    // Runs posted work until none has come for the quiet time, or until the limit.
    public void Pump(TimeSpan quiet, TimeSpan limit)
    {
        var end = DateTime.UtcNow + limit;
        while (DateTime.UtcNow < end)
        {
            var left = end - DateTime.UtcNow;
            if (!queue.TryTake(out var action, left < quiet ? left : quiet)) return;
            action();
            AfterEach?.Invoke();
        }
    }

    public void Settle() => Pump(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(20));

    public void Wait(TimeSpan time) => Pump(time, time);

    public bool IsDispatchRequired => Thread.CurrentThread != Thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => queue.Add(action));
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
            timer = new System.Threading.Timer(_ => thread.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
