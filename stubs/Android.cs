// Stand-in for Android's own API (Mono.Android): the stand-in device reports API 34, and an activity started
// with an intent is shown on the phone's screen.
using Stubs;

namespace Android.OS
{
    public enum BuildVersionCodes { S = 31, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub always returns API 34, while Android reports the API level of the device
            /// it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string text;

        private Uri(string text) => this.text = text;

        public static Uri Parse(string text) => new Uri(text);

        public override string ToString() => text;
    }
}

namespace Android.Content
{
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action) => Action = action;

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { MatchAll = 0x20000 }
}

namespace Android.App
{
    public class Activity
    {
        public void StartActivity(Android.Content.Intent intent) =>
            Screen.Show("intent", intent.Action + " " + intent.Data + " " + intent.Type);
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; init; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }
}

namespace Java.Interop
{
    internal static class JniEnvironment { }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformActivity
    {
        private static readonly Android.App.Activity activity = new();

        extension(Platform)
        {
            public static Android.App.Activity CurrentActivity => activity;
        }
    }
}
