/*
 * Installs process-wide crash handlers that show each unhandled exception in a crash dialog and
 * then end the process with exit code 1. The dialog text comes from ToSymbolicatedString. It
 * strips wrapper exceptions and copies the debug symbols and their assemblies out of the installed
 * APK into a cache folder. It then passes the stack trace to symbolicator types found by
 * reflection among the loaded assemblies. If any step throws, the plain Exception.ToString text is
 * shown instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using CSharpShellCore;
using Java.Interop;

namespace ApkTemplate
{
    public static class SettingsGenerated
    {
        public static readonly bool ShowAppUnhandledExceptions = true;
        /// <summary>
        /// Also handed to the symbolicator as its FallbackAssemblyName.
        /// </summary>
        public static readonly string AssemblyName = "DOTAKU";
        public static readonly int ConsoleFontSize = 15;
        public static readonly bool AppLightTheme = false;

        /// <summary>
        /// The handlers only take effect after this is called; each of the three sources forwards
        /// its exception to Log.
        /// </summary>
        public static void InitCrashNotifier()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;
        }

        static void AndroidEnvironmentOnUnhandledException(object sender, Android.Runtime.RaiseThrowableEventArgs e) => Log(e.Exception);
        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) => Log(e.Exception);
        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e) => Log(e.ExceptionObject as Exception);

        private static void Log(Exception ex)
        {
            try
            {
                // If building or showing the dialog throws, only that second exception's message
                // is shown, as a toast.
                CSharpShellCore.Utils.ShowAppCrashDialog(SettingsGenerated.ToSymbolicatedString(ex));
            }
            catch (Exception exception)
            {
                CSharpShellCore.Toast.Show(exception.Message);
            }
            // Runs whether or not the dialog succeeded, so the process always ends after a report.
            Environment.Exit(1);
        }

        public static string ToSymbolicatedString(Exception exception)
        {
            try
            {
                var e = exception;

                // TargetInvocatioException is a useless wrapper, unwrap its content
                if (e is TargetInvocationException) e = e.InnerException;

                // AggregateException is a useless wrapper, unwrap its content
                var unwrapGuard = 0;
                // The guard allows 16 unwraps; a deeper chain of AggregateExceptions falls back to
                // the original exception.
                while (e is AggregateException ae && ae.InnerException != null)
                {
                    if (unwrapGuard++ > 15)
                    {
                        // too much exceptions is a sign that something went wrong
                        e = exception;
                        break;
                    }
                    e = ae.InnerException;
                    if (e is TargetInvocationException) e = e.InnerException;
                }

                // Reads a private static field by reflection; dynamic lets the Android members
                // below be called without a static type. A missing field throws, which the outer
                // catch turns into the plain fallback text.
                dynamic activity = typeof(CSharpShellCore.Console).GetField("activity", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

                // Symbol files are cached under the app's cache directory; CreateDirectory does
                // nothing if the folder exists.
                var symbolsDir = Path.Combine(activity.CacheDir.AbsolutePath, ".assemblies");
                Directory.CreateDirectory(symbolsDir);

                Type symbolicatorType = null;
                Type stackTraceDecoratorType = null;
                // Both types are taken from the first assembly containing the symbolicator; if
                // none has it, the null type throws at the next step and the fallback text is
                // used.
                foreach (var asm in AssemblyLoadContext.Default.Assemblies)
                {
                    if ((symbolicatorType = asm.GetType("Sharpener.Symbolicator")) != null)
                    {
                        stackTraceDecoratorType = asm.GetType("Crash.StackTraceDecorator");
                        break;
                    }
                }
                symbolicatorType.GetProperty("FallbackDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, symbolsDir);
                symbolicatorType.GetProperty("FallbackAssemblyName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, AssemblyName);

                // The installed APK is opened as a zip only to list its entries; their contents
                // are read through the asset manager.
                var packageInfo = activity.PackageManager.GetPackageInfo(activity.PackageName, Android.Content.PM.PackageInfoFlags.MatchAll);
                var apkSource = packageInfo.ApplicationInfo.SourceDir;
                using (var zip = new ZipArchive(new FileStream(apkSource, FileMode.Open, FileAccess.Read)))
                {
                    foreach (var pdbEntry in zip.Entries?.Where(x => x.FullName.StartsWith("assemblies/") && x.FullName.EndsWith(".pdb")))
                    {
                        try
                        {
                            using (var pdbAssetStream = activity.Assets.OpenNonAssetFd(pdbEntry.FullName).CreateInputStream())
                            using (var fileStream = new FileStream(Path.Combine(symbolsDir, pdbEntry.Name), FileMode.Create, FileAccess.ReadWrite))
                            {
                                pdbAssetStream.CopyTo(fileStream);

                                try
                                {
                                    // The assembly beside each pdb is tried as .dll, then as .exe.
                                    // For example, assemblies/App.pdb looks for
                                    // assemblies/App.dll. If neither opens, the outer empty catch
                                    // skips the entry, leaving only the pdb copied.
                                    using (var peAssetStream = activity.Assets.OpenNonAssetFd(Path.ChangeExtension(pdbEntry.FullName, ".dll")).CreateInputStream())
                                    using (var managedStream = new FileStream(Path.Combine(symbolsDir, pdbEntry.Name.Replace(".pdb", ".dll")), FileMode.Create, FileAccess.ReadWrite))
                                        peAssetStream.CopyTo(managedStream);
                                }
                                catch
                                {
                                    using (var peAssetStream = activity.Assets.OpenNonAssetFd(Path.ChangeExtension(pdbEntry.FullName, ".exe")).CreateInputStream())
                                    using (var managedStream = new FileStream(Path.Combine(symbolsDir, pdbEntry.Name.Replace(".pdb", ".exe")), FileMode.Create, FileAccess.ReadWrite))
                                        peAssetStream.CopyTo(managedStream);
                                }
                            }
                        }
                        catch { }      // asset not found. Probably the current package has no debug symbols
                    }

                    // Decorate receives the unwrapped exception, not the one passed in.
                    string decoratedStack = stackTraceDecoratorType.GetMethod("Decorate", BindingFlags.Static | BindingFlags.Public).Invoke(null, new[] { e }) as string;
                    // Stack lines are split after turning CRLF into LF. The last argument is false
                    // only when Source is "CSharpShellCore" and TargetSite is null or declared in
                    // the "CSharpShell" assembly.
                    var symbolicatedString = symbolicatorType.GetMethod("Symbolicate", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { symbolsDir, e.Source, decoratedStack.Replace("\r\n", "\n").Split("\n"), e.Source != "CSharpShellCore" || e.TargetSite != null && e.TargetSite.DeclaringType.Assembly.GetName().Name != "CSharpShell" }) as string;
                    return symbolicatedString;
                }
            }
            catch { }

            // Reached when any step above threw; returns the original, not the unwrapped,
            // exception's text.
            return exception.ToString();
        }
    }
}
