/*
 * Opens settings from the profile page and checks that each control writes AppSettings to
 * SettingsManager.savePath and, where it has one, changes an application resource colour. Saved
 * rereads that file on each call, so the asserts check disk rather than App.settings. Reset, the
 * repair of a partial settings file on restart, themes with dynamic colours and the red tags are
 * covered as well; the red tags are written to the profile file, not the settings file.
 */
using cymedor;
using DOTAKU.Pages;
using Newtonsoft.Json;
using Stubs;

namespace Tests;

public class SettingsTests
{
    private static AppSettings Saved() => JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(SettingsManager.savePath));

    private static SettingsPage OpenSettings(Phone.PhoneDevice device)
    {
        // The settings button is on the profile page inside the tabs, while settings opens on top,
        // so CurrentPage and not Shown is cast.
        device.Tap(device.Shown().Button("Настройки"));
        return (SettingsPage)device.CurrentPage;
    }

    [Fact]
    public void EverySwitchAndTheSliderAreSavedAndShownAgain()
    {
        var device = PhoneRun.StartUser();
        var page = OpenSettings(device);
        var switches = page.All<Switch>().ToList();
        // The NSFW switch is left out because it needs the age popup first; each other switch is
        // tapped once, which turns it on, as the asserts below expect true for all of them.
        foreach (var toggle in switches.Where(toggle => toggle != page.FindByName<Switch>("nsfwSwitcher")))
            device.Tap(toggle);
        // Typing "12" into the slider sets its value, saved as imageBorders.
        device.Type(page.All<Slider>().Single(), "12");

        var saved = Saved();
        Assert.True(saved.customization.isHaloActive && saved.customization.isAutoOpenReader && saved.networking.isSmartEcoModeEnabled);
        Assert.True(saved.mangaReaderOptions.isVertical && saved.mangaReaderOptions.isRightToLeft && saved.mangaReaderOptions.shouldClear && saved.mangaReaderOptions.isAutoLoader);
        Assert.True(saved.specials.isEnglishContentEnabled && saved.storage.isHdDownloading);
        Assert.Equal(12, saved.mangaReaderOptions.imageBorders);
        // With isVertical on, the stack of horizontal reader options is hidden.
        Assert.False(page.FindByName<StackLayout>("mangaReaderHorizontalOrientationStack").IsVisible);

        // The page's only ImageButton closes settings; the reopened page is built from the saved
        // values, so every switch except NSFW shows as on and the slider as 12.
        device.Tap(page.All<ImageButton>().Single());
        page = OpenSettings(device);
        Assert.All(page.All<Switch>().Where(toggle => toggle != page.FindByName<Switch>("nsfwSwitcher")), toggle => Assert.True(toggle.IsToggled));
        Assert.Equal(12, page.All<Slider>().Single().Value);
    }

    [Fact]
    public void HaloSwitchRecoloursAtOnce()
    {
        var device = PhoneRun.StartUser();
        var halo = OpenSettings(device).FindByName<Switch>("HaloSwitch");

        // The Halo resource changes at once on each tap, with no restart, and returns to its first
        // colour on the second tap.
        device.Tap(halo);
        Assert.Equal(Color.FromArgb("#4a2969"), Application.Current.Resources["Halo"]);
        device.Tap(halo);
        Assert.Equal(Color.FromArgb("#180B28"), Application.Current.Resources["Halo"]);
    }

    [Fact]
    public void NsfwStaysOffUntilTheAgeIsConfirmed()
    {
        var device = PhoneRun.StartUser();
        var page = OpenSettings(device);
        var nsfw = page.FindByName<Switch>("nsfwSwitcher");

        // The first tap is refused: the switch stays off, nothing is saved, and a popup asks for
        // the age.
        device.Tap(nsfw);
        Assert.False(nsfw.IsToggled);
        Assert.False(Saved().specials.isNsfwActive);
        var popup = Assert.Single(Screen.Popups);

        // Confirming closes the popup, turns the switch on, saves the flag and logs a sound
        // message.
        device.Tap(popup.Button("Мне 18 лет и больше"));
        Assert.Empty(Screen.Popups);
        Assert.True(nsfw.IsToggled);
        Assert.True(Saved().specials.isNsfwActive);
        Assert.Contains(Screen.Messages, message => message.StartsWith("sound: ara"));

        // Turning the flag off needs no confirmation.
        device.Tap(nsfw);
        Assert.False(Saved().specials.isNsfwActive);
    }

    [Fact]
    public void ResetSetsEverySectionBackToItsDefaults()
    {
        var device = PhoneRun.StartUser();
        var page = OpenSettings(device);
        device.Tap(page.FindByName<Switch>("engContentSwitcher"));
        // These two values are changed in memory only and never saved, so the reset must overwrite
        // every section and not just the changed switch.
        App.settings.customization.appTheme = "Amber";
        App.settings.storage.savePath = "/elsewhere";

        device.Tap(page.Button("Сбросить настройки"));

        // The file must match a serialized new AppSettings exactly, string for string.
        Assert.Equal(JsonConvert.SerializeObject(new AppSettings()), File.ReadAllText(SettingsManager.savePath));
        Assert.True(PhoneRun.Showed("toast: Настройки сброшены до заводских\nТребуется перезапуск"));
    }

    [Fact]
    public void OldSettingsFileIsRepairedOnStart()
    {
        PhoneRun.StartUser();
        // Only two sections are written, with an empty savePath; on restart the missing sections
        // get defaults, the empty path becomes the DOTAKU folder in home, and the kept theme sets
        // the Primary colour.
        File.WriteAllText(SettingsManager.savePath, "{\"customization\":{\"appTheme\":\"Diamond\"},\"storage\":{\"savePath\":\"\"}}");

        PhoneRun.Start(fresh: false);

        Assert.Equal(Path.Combine(PhoneRun.Home, "DOTAKU"), Saved().storage.savePath);
        Assert.Equal("Diamond", Saved().customization.appTheme);
        Assert.False(Saved().mangaReaderOptions.isVertical);
        Assert.Equal(Color.FromArgb("#07c5a2"), Application.Current.Resources["Primary"]);
    }

    [Fact]
    public void ChosenThemeAndDynamicColoursRecolourTheApp()
    {
        var device = PhoneRun.StartUser();
        device.Tap(OpenSettings(device).Button("Темы"));
        var viewer = (ThemesViewer)device.CurrentPage;

        // Tapping a theme's button saves its name and sets Primary at once.
        device.Tap(viewer.Button("Convection"));
        Assert.Equal("Convection", Saved().customization.appTheme);
        Assert.Equal(Color.FromArgb("#5f7adb"), Application.Current.Resources["Primary"]);

        // The viewer's only switch turns dynamic colours on; Primary then comes from the wallpaper
        // colour at luminosity 0.9 instead of from the theme.
        device.Tap(viewer.All<Switch>().Single());
        Assert.True(Saved().customization.dynamicColorsEnabled);
        Assert.Equal(MaterialColorUtilities.Maui.WallpaperColorService.Wallpaper.WithLuminosity(0.9f), Application.Current.Resources["Primary"]);
    }

    [Fact]
    public void RedTagsAreMarkedAndUnmarked()
    {
        var device = PhoneRun.StartUser();
        device.Tap(OpenSettings(device).Button("Красные теги"));
        var tags = (TagsControl)device.CurrentPage;
        // Finds the row again on each call by its label text and returns that row's only switch.
        Switch TagSwitch(string name) => tags.All<HorizontalStackLayout>()
            .First(row => row.All<Label>().Any(label => label.Text == name)).All<Switch>().Single();
        Assert.True(TagSwitch("Gore").IsToggled);

        device.Tap(TagSwitch("Gore"));
        // Tags shown in Russian are stored under their English names, so Боевик is saved as
        // Action.
        device.Tap(TagSwitch("Боевик"));

        var redTags = JsonConvert.DeserializeObject<Profile>(File.ReadAllText(ProfileManager.savePath)).redTags;
        Assert.DoesNotContain("Gore", redTags);
        Assert.Contains("Action", redTags);
    }
}
