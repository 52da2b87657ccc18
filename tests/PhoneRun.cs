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

    // Runs the web stand-ins on their data less one file (the rest linked), as a service that lacks it.
    public static void WithoutData(string file, Action run)
    {
        string data = PhoneDevice.Web.DataFolder, copy = Path.Combine(Home, "web-data");
        if (Directory.Exists(copy)) Directory.Delete(copy, true);
        Mirror(data, copy, file.Split('/'));
        PhoneDevice.Web.DataFolder = copy;
        try { run(); }
        finally { PhoneDevice.Web.DataFolder = data; }
    }

    private static void Mirror(string from, string to, string[] left)
    {
        Directory.CreateDirectory(to);
        foreach (string entry in Directory.GetFileSystemEntries(from))
        {
            string name = Path.GetFileName(entry);
            if (name != left[0]) File.CreateSymbolicLink(Path.Combine(to, name), entry);
            else if (left.Length > 1) Mirror(entry, Path.Combine(to, name), left[1..]);
        }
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
