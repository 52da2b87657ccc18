/*
 * Code-behind for the settings page. The constructor copies the current App.settings values into
 * switches and a slider. Each handler then writes its control's state back into the matching
 * settings field and persists it with the awaited SaveChanges. Turning on adult content takes two
 * steps: the switch only opens a confirmation popup and flips itself back off, and the popup's
 * button sets the flag, plays a random bundled sound and turns the switch on with its handler
 * detached. The page also compares the installed version with the latest GitHub release, updates
 * the app-wide Halo colour, and opens related pages modally.
 */
using CommunityToolkit.Maui.Views;
using CSharpShellCore;
using Github.Api;
using Github;
using MauiLib;
using Plugin.Maui.Audio;
using DOTAKU.Pages;

namespace cymedor;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SettingsPage : ContentPage
{

    public SettingsPage()
    {
        InitializeComponent();
        closeButton.Source = ImageSource.FromResource("DOTAKU.Resources.Images.backButton.png");
        programVersion.Text = AppInfo.VersionString;
        dotnetVersion.Text = Environment.Version.ToString() + "\n.NET is a trademark or registered trademark of Microsoft Corporation";
        smartEcoModeSwitcher.IsToggled = App.settings.networking.isSmartEcoModeEnabled;
        readerOrientationSwitcher.IsToggled = App.settings.mangaReaderOptions.isVertical;
        // The horizontal-direction options are shown only when the reader is not vertical.
        // ToggleReaderOrientation applies the same rule.
        mangaReaderHorizontalOrientationStack.IsVisible = !readerOrientationSwitcher.IsToggled;
        readerHorizontalOrientationSwitcher.IsToggled = App.settings.mangaReaderOptions.isRightToLeft;
        stackClearSwitcher.IsToggled = App.settings.mangaReaderOptions.shouldClear;
        imageBordersSlider.Value = App.settings.mangaReaderOptions.imageBorders;
        mangaReaderAutoLoaderSwitcher.IsToggled = App.settings.mangaReaderOptions.isAutoLoader;
        nsfwSwitcher.IsToggled = App.settings.specials.isNsfwActive;
        HdDownloadingSwitcher.IsToggled = App.settings.storage.isHdDownloading;
        autoOpenReaderSwitch.IsToggled = App.settings.customization.isAutoOpenReader;
        engContentSwitcher.IsToggled = App.settings.specials.isEnglishContentEnabled;
        HaloSwitch.IsToggled = App.settings.customization.isHaloActive;
        // This handler is attached only after IsToggled has been loaded. Restoring a stored true
        // value above therefore does not open the confirmation popup.
        nsfwSwitcher.Toggled += ToggleNsfw;
    }

    private async void OpenThemesViewer(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new ThemesViewer());
    }

    private async void ClosePage(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }

    private void ResetSettings(object sender, EventArgs e)
    {
        // Nothing here reloads the controls from the reset values, so the switches keep their old
        // positions until the page is built again.
        App.settings.ResetSettings();
        Toast.MakeText("Настройки сброшены до заводских\nТребуется перезапуск").Show();
    }

    private async void ToggleSmartEcoMode(object sender, ToggledEventArgs e)
    {
        // Each toggle handler follows the same order: change the in-memory setting first, then
        // await SaveChanges to persist it.
        App.settings.networking.isSmartEcoModeEnabled = smartEcoModeSwitcher.IsToggled;
        await App.settings.SaveChanges();
    }

    private async void ToggleStackClear(object sender, ToggledEventArgs e)
    {
        App.settings.mangaReaderOptions.shouldClear = stackClearSwitcher.IsToggled;
        await App.settings.SaveChanges();
    }

    private async void ToggleReaderOrientation(object sender, ToggledEventArgs e)
    {
        App.settings.mangaReaderOptions.isVertical = readerOrientationSwitcher.IsToggled;
        mangaReaderHorizontalOrientationStack.IsVisible = !readerOrientationSwitcher.IsToggled;
        await App.settings.SaveChanges();
    }

    private async void ToggleReaderHorizontalOrientation(object sender, ToggledEventArgs e)
    {
        App.settings.mangaReaderOptions.isRightToLeft = readerHorizontalOrientationSwitcher.IsToggled;
        await App.settings.SaveChanges();
    }

    private async void ToggleMangaReaderAutoLoader(object sender, ToggledEventArgs e)
    {
        App.settings.mangaReaderOptions.isAutoLoader = mangaReaderAutoLoaderSwitcher.IsToggled;
        await App.settings.SaveChanges();
    }

    private async void ToggleNsfw(object sender, ToggledEventArgs e)
    {
        // The flag is not set here. Setting IsToggled back to false raises Toggled again, which
        // runs the else branch and stores and saves false. The flag stays off until the popup
        // button is pressed.
        if (nsfwSwitcher.IsToggled)
        {
            Button button = new Button();
            button.Text = "Мне 18 лет и больше";
            button.Clicked += ForceNsfw;
            NotificationPopup popup = new NotificationPopup("Внимание!", "Вы собираетесь включить отображение контента, предназначенного только для взрослых (18+).\n\nВключая эту опцию, вы подтверждаете, что вам исполнилось 18 лет и вы осознаёте, что можете увидеть контент для взрослых.\n\nВы можете отключить NSFW-контент в любое время в настройках.", singleButton: button);
            this.ShowPopup(popup);
            nsfwSwitcher.IsToggled = false;
        }
        else
        {
            App.settings.specials.isNsfwActive = false;
            await App.settings.SaveChanges();
        }
    }

    /// <summary>
    /// The popup button runs this. The sound is prepared first, then the flag is saved, then the
    /// switch is turned on. Detaching ToggleNsfw around that assignment stops it from reopening the
    /// popup and flipping the switch back.
    /// </summary>
    private async void ForceNsfw(object sender, EventArgs e)
    {
        await PlayAraAra();
        App.settings.specials.isNsfwActive = true;
        await App.settings.SaveChanges();
        nsfwSwitcher.Toggled -= ToggleNsfw;
        nsfwSwitcher.IsToggled = true;
        nsfwSwitcher.Toggled += ToggleNsfw;
    }

    private async Task PlayAraAra()
    {
        Random random = new Random();
        // Next(5) returns 0 to 4, so the file name is one of five; a draw of 3 gives "ara3.mp3".
        string soundFile = "ara" + random.Next(5).ToString() + ".mp3";
        string cacheFilePath = Path.Combine(FileSystem.CacheDirectory, soundFile);
        // Each asset is copied into the cache directory only the first time; later plays reuse
        // that file, because the player is created from a file path.
        if (!File.Exists(cacheFilePath))
        {
            using (Stream soundStream = Ui.GetAsset(soundFile))
            {
                using (FileStream outputStream = File.Create(cacheFilePath))
                {
                    await soundStream.CopyToAsync(outputStream);
                }
            }
        }
        IAudioPlayer araPlayer = AudioManager.Current.CreatePlayer(cacheFilePath);
        // Playback is started but not awaited, so ForceNsfw continues while the sound plays.
        araPlayer.Play();
    }

    private async void ToggleHdDownloading(object sender, ToggledEventArgs e)
    {
        App.settings.storage.isHdDownloading = ((Switch)sender).IsToggled;
        await App.settings.SaveChanges();
    }

    private async void ToggleAutoOpenReader(object sender, ToggledEventArgs e)
    {
        App.settings.customization.isAutoOpenReader = ((Switch)sender).IsToggled;
        await App.settings.SaveChanges();
    }

    private async void ChangeImageBorders(object sender, EventArgs e)
    {
        // Convert.ToSByte rounds the slider's double to the nearest integer, with halves going to
        // the even neighbour (4.5 gives 4, 5.5 gives 6). Values outside -128..127 throw
        // OverflowException.
        App.settings.mangaReaderOptions.imageBorders = Convert.ToSByte(imageBordersSlider.Value);
        await App.settings.SaveChanges();
    }

    private async void CheckUpdate(object sender, EventArgs e)
    {
        // When offline, the method returns before any request is made.
        if(App.isOnline == false)
        {
            Toast.MakeText("Нет соединения с интернетом").Show();
            return;
        }
        ReleaseData releaseData = await GithubApi.GetReleaseData();
        // The two versions are compared as plain strings, so any mismatch with the installed
        // AppInfo.VersionString leads to the update prompt.
        if(GithubApi.GetLatestVersion(releaseData) != AppInfo.VersionString)
        {
            // Accepting opens the latest release page. Declining shows the changelog instead, and
            // that alert offers the download once more.
            bool answer = await this.DisplayAlert("Новая версия", "Доступна новая версия DOTAKU " + GithubApi.GetLatestVersion(releaseData) + "\nРекомендуется обновиться до последней версии приложения.", "Скачать", "Changelog");
            if (answer == true)
            {
                var uri = new Uri("https://github.com/cymedor/DOTAKU/releases/latest");
                await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            else
            {
                answer = await this.DisplayAlert("Changelog", GithubApi.GetChangelog(releaseData), "Скачать", "ок");
                if (answer == true)
                {
                    var uri = new Uri("https://github.com/cymedor/DOTAKU/releases/latest");
                    await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                }
            }
        }
        else
        {
            Toast.MakeText("У вас последняя версия").Show();
        }
    }

    private async void OpenTagsControl(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new TagsControl());
    }

    private async void HaloToggled(object sender, ToggledEventArgs e)
    {
        App.settings.customization.isHaloActive = ((Switch)sender).IsToggled;
        await App.settings.SaveChanges();
        // The Halo colour comes from the current theme's entry: its halo colour when the option is
        // on, its tertiary colour when it is off.
        if (App.settings.customization.isHaloActive)
        {
            // Replacing the app-wide resource updates every element that references Halo as a
            // dynamic resource, without restarting.
            Application.Current.Resources["Halo"] = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].halo);
        }
        else
        {
            Application.Current.Resources["Halo"] = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].tertiary);
        }
    }

    private async void EnglishContentToggled(object sender, EventArgs e)
    {
        App.settings.specials.isEnglishContentEnabled = ((Switch)sender).IsToggled;
        await App.settings.SaveChanges();
    }

    private async void OpenLink(object sender, EventArgs e)
    {
        // The link is read from the clicked Button's BindingContext, in the same way as on the
        // profile page.
        var uri = new Uri(((Button)sender).BindingContext.ToString());
        await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
    }
}
