// Stand-in for the phone's display: what the other stand-ins show (toasts, popups, dialogs, intents, sounds)
// is put here, and the stand-in phone (stubs/Phone) prints it. Tests read it too.
using CommunityToolkit.Maui.Views;

namespace Stubs;

public static class Screen
{
    public static readonly List<string> Messages = new();
    public static readonly List<Popup> Popups = new();

    // Where the phone prints what is shown, as it is shown.
    public static Action<string> Printer;

    public static void Show(string kind, string text)
    {
        lock (Messages) Messages.Add(kind + ": " + text);
        Printer?.Invoke("» " + kind + ": " + text);
    }
}
