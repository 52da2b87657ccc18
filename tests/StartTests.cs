/*
 * Checks start-up: a first run shows the welcome page in the default colour, and a later run loads
 * the saved profile and theme and follows the phone's network state. A child process runs the
 * phone on unparseable settings to check the printed crash report and the exit code. The last test
 * checks how the crash report unwraps nested exceptions, which depends on whether the console's
 * host activity is set.
 */
using System.Diagnostics;
using System.Reflection;
using ApkTemplate;
using cymedor;

namespace Tests;

public class StartTests
{
    [Fact]
    public void FirstStartWelcomesAndLaterStartsLoadTheSavedUser()
    {
        var device = PhoneRun.Start();
        Assert.IsType<WelcomePage>(device.CurrentPage);
        Assert.Equal(Color.FromArgb("#9955d9"), Application.Current.Resources["Primary"]);

        device.Tap(device.CurrentPage.Button("Начать"));
        Assert.IsType<TPage>(device.CurrentPage);
        Assert.IsType<ProfilePage>(device.Shown());
        App.settings.customization.appTheme = "Scarlet";
        // The save is waited for because the next start reads the file.
        App.settings.SaveChanges().Wait();

        // The start is offline; App.isOnline then follows Network.Set without a restart.
        device = PhoneRun.Start(fresh: false, online: false);
        Assert.IsType<TPage>(device.CurrentPage);
        Assert.Equal("unknown", App.profile.userName);
        Assert.Equal(Color.FromArgb("#f65151"), Application.Current.Resources["Primary"]);
        Assert.False(App.isOnline);
        device.Network.Set(true);
        Assert.True(App.isOnline);
    }

    [Fact]
    public void UnhandledExceptionIsReportedAndEndsTheProgram()
    {
        string home = Path.Combine(PhoneRun.Home, "crashing-phone");
        Directory.CreateDirectory(home);
        File.WriteAllText(Path.Combine(home, "version-tracking"), "1.0");
        // A separate home holds a version-tracking file and unparseable settings JSON, which the
        // child phone meets at start.
        File.WriteAllText(Path.Combine(home, "dotakuSettings.json"), "{ broken");

        var phone = Process.Start(new ProcessStartInfo("dotnet", [typeof(Phone.PhoneDevice).Assembly.Location, "--home", home])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
        // Output is read to its end before waiting for exit, so the child cannot block on a full
        // output pipe; the wait is capped at 30 seconds.
        string screen = phone.StandardOutput.ReadToEnd();
        Assert.True(phone.WaitForExit(30000));

        Assert.Equal(1, phone.ExitCode);
        Assert.Contains("» crash: System.NullReferenceException", screen);
        // The crash line names a NullReferenceException and the stack includes the App
        // constructor.
        Assert.Contains("cymedor.App..ctor()", screen);
    }

    [Fact]
    public void CrashReportUnwrapsInvocationAndAggregateWrappers()
    {
        var cause = new InvalidOperationException("причина");
        var wrapped = new TargetInvocationException(new AggregateException(new AggregateException(new TargetInvocationException(cause))));
        // Without the host's activity only the plain text of the whole exception is given.
        Assert.Equal(wrapped.ToString(), SettingsGenerated.ToSymbolicatedString(wrapped));

        // The private static activity field is set by reflection and cleared in finally; test
        // parallelization is off for the assembly, so no other test sees it set.
        var activity = typeof(CSharpShellCore.Console).GetField("activity", BindingFlags.NonPublic | BindingFlags.Static);
        activity.SetValue(null, new CrashHost.Activity());
        try
        {
            // With the activity, the report unwraps all four wrappers down to the innermost cause
            // and gives its type name and message.
            Assert.Equal("InvalidOperationException: причина", SettingsGenerated.ToSymbolicatedString(wrapped));
        }
        finally
        {
            activity.SetValue(null, null);
        }
    }
}
