// Stand-in for the CSharpShell runtime (CSharpShellCore): toasts and the crash dialog appear on the phone's screen,
// Console writes to the standard error stream.
using Stubs;

namespace CSharpShellCore;

public class Toast
{
    public enum ToastLength { Short, Long }

    private readonly string text;

    private Toast(string text) => this.text = text;

    public static Toast MakeText(string text, ToastLength length = ToastLength.Short) => new Toast(text);

    public static void Show(string text) => MakeText(text).Show();

    public void Show() => Screen.Show("toast", text);
}

public static class Console
{
    // The host's activity; none on the stand-in phone.
    private static object activity = null;

    public static void WriteLine(string text) => System.Console.Error.WriteLine(text);
}

public static class Utils
{
    public static void ShowAppCrashDialog(string text) => Screen.Show("crash", text);
}
