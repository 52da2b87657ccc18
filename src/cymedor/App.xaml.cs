/*
 * Sets up the app's colors and first page at startup. On first launch it applies the fixed "Lilac"
 * theme and shows the welcome page. Otherwise it loads the saved profile and settings, applies the
 * chosen or system colors and shows the main page. The static fields share the profile, settings,
 * online flag and system palette with other code. The online flag is set at startup and refreshed
 * on every connectivity change.
 */
namespace cymedor;
using Android.OS;
using MaterialColorUtilities.Maui;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;

public partial class App : Application
{
    public static Profile? profile;
    public static AppSettings? settings;
    public static bool isOnline;
    public static ResourceDictionary materialYouColors;

    public App()
    {
        InitializeComponent();
        // On first launch no saved settings are read, so the hard-coded "Lilac" entry supplies the
        // welcome page's colors.
        if (VersionTracking.IsFirstLaunchEver)
        {
            var curTheme = Themes.themesDictionary["Lilac"];
            this.Resources["Primary"] = Color.FromHex(curTheme.primary);
            this.Resources["Secondary"] = Color.FromHex(curTheme.secondary);
            this.Resources["Tertiary"] = Color.FromHex(curTheme.tertiary);
            this.Resources["Halo"] = Color.FromHex(curTheme.halo);
            MainPage = new WelcomePage();
        }
        else
        {
            // Must run before LoadTheme and FixBugsFromOldVersions, which both read settings; it
            // waits on both loads through Result before returning.
            InitializeUser();
            LoadTheme();
            settings.FixBugsFromOldVersions();
            MainPage = new TPage();
        }

        CheckConnection();
        // Re-checks on each connectivity change so isOnline follows the current network state.
        Connectivity.ConnectivityChanged += (sender, e) =>
        {
            CheckConnection();
        };
    }

    public static async void InitializeUser()
    {
        profile = ProfileManager.LoadProfile().Result;
        settings = SettingsManager.LoadSettings().Result;
    }

    internal void LoadTheme()
    {
        // The system palette is only read on Android 12 (API level S) or later.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
        {
            materialYouColors = new ResourceDictionary();
            IMaterialColorService.Current.Initialize(materialYouColors);
        }
        if (settings.customization.dynamicColorsEnabled && Build.VERSION.SdkInt >= BuildVersionCodes.S)
        {
            // Maps the system palette onto the app's four color keys; Halo reuses the same color
            // as Primary.
            Resources["Primary"] = materialYouColors["OnPrimary"];
            Resources["Secondary"] = materialYouColors["Primary"];
            Resources["Tertiary"] = materialYouColors["Background"];
            Resources["Halo"] = materialYouColors["OnPrimary"];
        }
        else
        {
            Current.Resources["Primary"] = Color.FromHex(Themes.themesDictionary[settings.customization.appTheme].primary);
            Current.Resources["Secondary"] = Color.FromHex(Themes.themesDictionary[settings.customization.appTheme].secondary);
            Current.Resources["Tertiary"] = Color.FromHex(Themes.themesDictionary[settings.customization.appTheme].tertiary);
            // With halo turned off, Halo takes the theme's tertiary color, so it matches Tertiary.
            if (settings.customization.isHaloActive == false)
                Current.Resources["Halo"] = Color.FromHex(Themes.themesDictionary[settings.customization.appTheme].tertiary);
            else Current.Resources["Halo"] = Color.FromHex(Themes.themesDictionary[settings.customization.appTheme].halo);
        }
    }

    private async void CheckConnection()
    {
        // Only NetworkAccess.Internet counts as online; local-only or constrained access sets
        // isOnline to false.
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            isOnline = true;
        else isOnline = false;
    }
}
