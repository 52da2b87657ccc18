/*
 * Test doubles for the crash path. Activity mimics an installed package whose cache folder and
 * source APK share one temporary folder. Symbolicator hands back its lines unchanged, and
 * StackTraceDecorator gives only the type name and message, so crash text stays predictable.
 */
using System.IO.Compression;

// What the APK template's host hands to SettingsGenerated.ToSymbolicatedString: its activity (an installed package
// without debug symbols) and the symbolicator's types, which take the decorated trace as it is.
namespace Tests.CrashHost
{
    public class Activity
    {
        private static readonly string folder = Directory.CreateTempSubdirectory("dotaku-crash").FullName;

        public Activity()
        {
            // Writes an empty zip at app.apk, so SourceDir names a file that opens as an archive.
            using (ZipFile.Open(Path.Combine(folder, "app.apk"), ZipArchiveMode.Create)) { }
        }

        public Folder CacheDir => new() { AbsolutePath = folder };
        public string PackageName => "com.cymedor.dotaku";
        /// <summary>
        /// PackageManager and ApplicationInfo return the activity itself, so chains ending in
        /// SourceDir resolve on one object.
        /// </summary>
        public Activity PackageManager => this;
        public Activity ApplicationInfo => this;
        public string SourceDir => Path.Combine(folder, "app.apk");
        public Activity GetPackageInfo(string name, Android.Content.PM.PackageInfoFlags flags) => this;
    }

    public class Folder
    {
        public string AbsolutePath { get; init; }
    }
}

namespace Sharpener
{
    public static class Symbolicator
    {
        private static string FallbackDirectory { get; set; }
        private static string FallbackAssemblyName { get; set; }

        /// <summary>
        /// Joins the lines with newlines and ignores directory, source and fromApp.
        /// </summary>
        public static string Symbolicate(string directory, string source, string[] lines, bool fromApp) => string.Join("\n", lines);
    }
}

namespace Crash
{
    public static class StackTraceDecorator
    {
        public static string Decorate(Exception exception) => exception.GetType().Name + ": " + exception.Message;
    }
}
