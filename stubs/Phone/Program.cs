// The stand-in phone's start: `dotnet run --project stubs/Phone [-- --home DIR] [--offline]`.
using ApkTemplate;
using Phone;
using Stubs;

string home = "phone-home";
bool online = true;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--home") home = args[++i];
    else if (args[i] == "--offline") online = false;
}

Screen.Printer = Console.WriteLine;
var device = PhoneDevice.Install(home, online);
if (SettingsGenerated.ShowAppUnhandledExceptions) SettingsGenerated.InitCrashNotifier();
device.StartApp();

var screen = new PhoneScreen(device);
Console.WriteLine(PhoneScreen.Help);
Console.Write(screen.Render());
while (true)
{
    var input = Task.Run(Console.ReadLine);
    while (!input.IsCompleted) device.Ui.Pump(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50));
    if (input.Result != null && Console.IsInputRedirected) Console.WriteLine("> " + input.Result);
    // End of input switches the phone off just as quit does.
    if (input.Result == null || !screen.Execute(input.Result)) break;
    device.Ui.Settle();
    Console.Write(screen.Render());
}
