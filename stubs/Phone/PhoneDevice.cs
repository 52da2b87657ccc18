// The stand-in phone: does the host's part for the app (device folder, device services, the app's start,
// stand-in handlers with animations and dialogs), as Android and MAUI's platform layer would.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Stubs;

namespace Phone;

public class PhoneDevice : IMauiContext
{
    public static PhoneDevice Current { get; private set; }

    public string Home { get; private set; }
    public UiThread Ui { get; } = new();
    public DeviceConnectivity Network { get; } = new();
    public DeviceFilePicker FilePicker { get; } = new();
    public Application App { get; private set; }

    // The web-service stand-ins, started once in this process unless every address variable is already set.
    public static WebApis.Server Web { get; private set; }
    public Window Window { get; private set; }

    // An alert or action sheet waiting for one of its buttons.
    public (string[] buttons, TaskCompletionSource<string> answer)? Dialog { get; private set; }

    public IServiceProvider Services { get; private set; }
    /// <summary>
    /// No handlers factory is given here, unlike a MAUI app's context. The window and pages get
    /// ElementStandIn or ViewStandIn handlers set directly instead.
    /// </summary>
    public IMauiHandlersFactory Handlers => null;

    // The device folder behind HOME, the web services and the device's services.
    public static PhoneDevice Install(string home, bool online = true)
    {
        var device = Current = new PhoneDevice();
        device.Home = Directory.CreateDirectory(home).FullName;
        Environment.SetEnvironmentVariable("HOME", device.Home);
        // The web services, answering only while the device has a network.
        if (Web == null && WebApis.Server.Services.Keys.Any(variable => string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable))))
        {
            Web = new WebApis.Server();
            Web.SetAddressVariables();
        }
        device.Network.ConnectivityChanged += (_, e) => { if (Web != null) Web.Online = e.NetworkAccess == NetworkAccess.Internet; };
        device.Ui.Attach();
        device.Ui.AfterEach = device.GiveHandlers;
        device.Ui.WaitsForUser = () => device.Dialog != null || device.FilePicker.Pending != null;
        device.Network.Set(online);

        var services = new ServiceCollection();
        services.AddSingleton<IAnimationManager>(new AnimationManager(new UiTicker(device.Ui)));
        services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
            (_, _) => async (page, alert) => await device.Ask("alert", alert.Title + ": " + alert.Message, alert.Accept, alert.Cancel) is string answer && answer == alert.Accept);
        services.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet",
            (_, _) => async (page, sheet) => await device.Ask("action sheet", sheet.Title, [.. sheet.Buttons, sheet.Destruction, sheet.Cancel]));
        device.Services = services.BuildServiceProvider();

        DispatcherProvider.SetCurrent(device.Ui);
        SetStatic(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !device.Ui.IsDispatchRequired), (Action<Action>)(action => device.Ui.Dispatch(action)));
        SetStatic(typeof(VersionTracking), "SetDefault", new DeviceVersionTracking(device.Home));
        SetStatic(typeof(Connectivity), "SetCurrent", device.Network);
        SetStatic(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", device.FilePicker);
        SetStatic(typeof(Browser), "SetDefault", new DeviceBrowser());
        SetStatic(typeof(Launcher), "SetDefault", new DeviceBrowser());
        SetStatic(typeof(AppInfo), "SetCurrent", new DeviceAppInfo(typeof(cymedor.App).Assembly));
        SetStatic(typeof(FileSystem), "SetCurrent", new DeviceFileSystem(device.Home));
        SetStatic(typeof(DeviceInfo), "SetCurrent", new DeviceInfoStandIn());
        PlatformFiles.Install();
        return device;
    }

    // The app's own start, its window, and handlers for what it shows.
    public void StartApp()
    {
        var mauiApp = cymedor.MauiProgram.CreateMauiApp();
        App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        App.Handler = new ElementStandIn(this);
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(this));
        Window.Handler = new ElementStandIn(this);
        GiveHandlers();
        Ui.Settle();
    }

    // The page on the screen: the top modal page, else the window's page.
    public Page CurrentPage => Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page;

    public void Answer(string line)
    {
        var dialog = Dialog.Value;
        Dialog = null;
        // A typed line that is not one of the buttons still closes the dialog and answers null,
        // whereas on a phone only a button closes it.
        dialog.answer.SetResult(dialog.buttons.Contains(line) ? line : null);
    }

    private Task<string> Ask(string kind, string text, params string[] buttons)
    {
        buttons = buttons.Where(button => button != null).ToArray();
        Screen.Show(kind, text + " [" + string.Join(" | ", buttons) + "]");
        var answer = new TaskCompletionSource<string>();
        Dialog = (buttons, answer);
        return answer.Task;
    }

    private void GiveHandlers()
    {
        if (Window == null) return;
        foreach (var page in Window.Navigation.ModalStack.Prepend(Window.Page))
        {
            GiveHandler(page);
            if (page is MultiPage<Page> multiPage)
                foreach (var child in multiPage.Children) GiveHandler(child);
        }
    }

    private void GiveHandler(Page page)
    {
        if (page != null && page.Handler == null) page.Handler = new ViewStandIn(this);
    }

    private static void SetStatic(Type type, string method, params object[] values) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, values);

    /// <summary>
    /// These handlers map no properties and wrap a plain object, so nothing a page sets reaches any
    /// platform view.
    /// </summary>
    private class ElementStandIn : ElementHandler<IElement, object>
    {
        public ElementStandIn(IMauiContext context) : base(new PropertyMapper<IElement>()) => SetMauiContext(context);
        protected override object CreatePlatformElement() => new object();
    }

    private class ViewStandIn : ViewHandler<IView, object>
    {
        public ViewStandIn(IMauiContext context) : base(new PropertyMapper<IView>()) => SetMauiContext(context);
        protected override object CreatePlatformView() => new object();
    }

    // The animation clock: about 60 frames a second on the UI thread.
    private class UiTicker(UiThread ui) : ITicker
    {
        private IDispatcherTimer timer;
        public bool IsRunning => timer?.IsRunning == true;
        /// <summary>
        /// Animations are always enabled here, whereas Android's ticker reports them off when the
        /// system has animations disabled.
        /// </summary>
        public bool SystemEnabled => true;
        public Action Fire { get; set; }
        public int MaxFps { get; set; } = 60;

        public void Start()
        {
            if (timer == null)
            {
                timer = ui.CreateTimer();
                timer.Tick += (_, _) => Fire?.Invoke();
            }
            timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
            timer.Start();
        }

        public void Stop() => timer?.Stop();
    }
}
