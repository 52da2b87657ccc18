using System.Reflection;
using Phone;
using Stubs;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Starts the app on the stand-in phone as `dotnet run --project stubs/Phone` does, without the screen.
public static class PhoneRun
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "dotaku-tests-" + Environment.ProcessId);

    // The test runner holds pool threads; the app's async file and network work needs free ones.
    static PhoneRun() => ThreadPool.SetMinThreads(16, 16);

    public static PhoneDevice Start(bool fresh = true, bool online = true)
    {
        if (fresh && Directory.Exists(Home)) Directory.Delete(Home, true);
        lock (Screen.Messages) Screen.Messages.Clear();
        lock (Screen.Popups) Screen.Popups.Clear();
        // Each start is a new process, where the app's static download counters begin at zero.
        foreach (var counter in typeof(cymedor.MangaChapterSaver).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(field => field.Name.StartsWith("downloaded")))
            counter.SetValue(null, Activator.CreateInstance(counter.FieldType));
        var device = PhoneDevice.Install(Home, online);
        device.StartApp();
        return device;
    }

    // A first start, past WelcomePage.
    public static PhoneDevice StartUser()
    {
        var device = Start();
        device.Tap(device.CurrentPage.Button("Начать"));
        return device;
    }

    public static IEnumerable<T> All<T>(this Element root) =>
        ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>();

    public static Button Button(this Element root, string text) => root.All<Button>().First(button => button.Text == text);

    public static Page Shown(this PhoneDevice device) => device.CurrentPage is TabbedPage tabs ? tabs.CurrentPage : device.CurrentPage;

    public static void Tap(this PhoneDevice device, View view, int taps = 1)
    {
        PhoneScreen.Tap(view, taps);
        device.Ui.Settle();
    }

    public static void Type(this PhoneDevice device, View view, string text)
    {
        PhoneScreen.Type(view, text);
        device.Ui.Settle();
    }

    public static void Choose(this PhoneDevice device, string button)
    {
        device.Answer(button);
        device.Ui.Settle();
    }

    // Runs the phone's main thread until the app's task ends.
    public static T Await<T>(this PhoneDevice device, Task<T> task)
    {
        while (!task.IsCompleted) device.Ui.Pump(TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(20));
        return task.Result;
    }

    public static bool Showed(string message)
    {
        lock (Screen.Messages) return Screen.Messages.Contains(message);
    }
}
