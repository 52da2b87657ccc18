// Stand-ins for the MAUI Essentials that are not implemented on plain net10.0: they play the device's part
// on the stand-in phone, keeping their state in the device folder.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Stubs;

namespace Phone;

public class DeviceVersionTracking(string home) : IVersionTracking
{
    private bool? firstLaunchEver;

    // The first read decides, from the record file, and records this launch.
    public bool IsFirstLaunchEver
    {
        get
        {
            if (firstLaunchEver == null)
            {
                var record = Path.Combine(home, "version-tracking");
                firstLaunchEver = !File.Exists(record);
                File.WriteAllText(record, CurrentVersion);
            }
            return firstLaunchEver.Value;
        }
    }

    public void Track() => _ = IsFirstLaunchEver;
    /// <summary>
    /// On this phone, first launch for the current version or build is the same as first launch
    /// ever, because the record file keeps no history and PreviousVersion is always null. MAUI
    /// instead tracks each version and build it has seen.
    /// </summary>
    public bool IsFirstLaunchForCurrentVersion => IsFirstLaunchEver;
    public bool IsFirstLaunchForCurrentBuild => IsFirstLaunchEver;
    public string CurrentVersion => AppInfo.Current.VersionString;
    public string CurrentBuild => AppInfo.Current.BuildString;
    public string PreviousVersion => null;
    public string PreviousBuild => null;
    public string FirstInstalledVersion => CurrentVersion;
    public string FirstInstalledBuild => CurrentBuild;
    public IReadOnlyList<string> VersionHistory => [CurrentVersion];
    public IReadOnlyList<string> BuildHistory => [CurrentBuild];
    /// <summary>
    /// The version or build argument is ignored here, unlike MAUI, which also compares it with the
    /// current one.
    /// </summary>
    public bool IsFirstLaunchForVersion(string version) => IsFirstLaunchEver;
    public bool IsFirstLaunchForBuild(string build) => IsFirstLaunchEver;
}

public class DeviceConnectivity : IConnectivity
{
    private bool online = true;

    public NetworkAccess NetworkAccess => online ? NetworkAccess.Internet : NetworkAccess.None;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => online ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Set(bool online)
    {
        this.online = online;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}

// Asks on the screen; the phone answers with the next typed line (a path, or empty to cancel).
public class DeviceFilePicker : IFilePicker
{
    public TaskCompletionSource<string> Pending { get; private set; }

    public async Task<FileResult> PickAsync(PickOptions options = null)
    {
        Pending = new TaskCompletionSource<string>();
        Screen.Show("file picker", (options?.PickerTitle ?? "Выберите файл") + " (путь к файлу, пустая строка — отмена)");
        var path = await Pending.Task;
        Pending = null;
        return string.IsNullOrWhiteSpace(path) ? null : new FileResult(Path.GetFullPath(path.Trim()));
    }

    /// <summary>
    /// At most one file comes back, because PickAsync asks only once, and the options' file types
    /// filter nothing here.
    /// </summary>
    public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
    {
        var file = await PickAsync(options);
        return file == null ? [] : [file];
    }
}

public class DeviceBrowser : IBrowser, ILauncher
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Screen.Show("browser", uri.ToString());
        return Task.FromResult(true);
    }

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Screen.Show("launcher", uri.ToString());
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Screen.Show("launcher", request.File.FullPath);
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

public class DeviceAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => "com.cymedor.dotaku";
    public string Name => app.GetName().Name;
    public string VersionString => app.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
    public Version Version => app.GetName().Version;
    public string BuildString => Version.Build.ToString();
    public void ShowSettingsUI() => Screen.Show("settings", Name);
    /// <summary>
    /// The theme is always Dark here, whereas MAUI reports the system's setting.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Dark;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

public class DeviceFileSystem(string home) : IFileSystem
{
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(home, "cache")).FullName;
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(home, "data")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(MauiLib.Ui.GetAsset(filename));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(MauiLib.Ui.Assets.Contains(filename));
}

public class DeviceInfoStandIn : IDeviceInfo
{
    public string Model => "Stand-in phone";
    public string Manufacturer => "DOTAKU";
    public string Name => "phone";
    public string VersionString => "14";
    public Version Version => new Version(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}
