/*
 * Drives the profile page on the test phone and checks the profile JSON file after each step: the
 * defaults of a first start, renaming, deletion, a fresh profile in place of an empty file, the
 * three avatar sources and the links in settings. Most tests begin with PhoneRun.StartUser, which
 * wipes the home folder and taps past the welcome page, so Shown returns the profile page. Saved
 * reads ProfileManager.savePath again on each call, so the asserts check what the app wrote to
 * disk and not only App.profile.
 */
using CommunityToolkit.Maui.ImageSources;
using CommunityToolkit.Maui.Views;
using cymedor;
using Newtonsoft.Json;
using Phone;
using Stubs;

namespace Tests;

public class ProfileTests
{
    /// <summary>
    /// Deserializes the file anew on each call; if the file is absent, File.ReadAllText throws, so
    /// call it only once the app has written the profile.
    /// </summary>
    private static Profile Saved() => JsonConvert.DeserializeObject<Profile>(File.ReadAllText(ProfileManager.savePath));

    [Fact]
    public void NewProfileHasItsDefaultsAndIsRenamedAndDeleted()
    {
        var device = PhoneRun.StartUser();
        // Saved is read at once, so the first start must already have written the profile with its
        // defaults.
        var profile = Saved();
        Assert.Equal("unknown", profile.userName);
        Assert.True(profile.folders["Недавние"].isSystemly && profile.folders["Сохраненные"].isSystemly);
        Assert.StartsWith("В этой папке хранится вся скаченная", profile.folders["Сохраненные"].description);
        // Assert.Equal compares the sequences element by element, so the order of the default red
        // tags is checked too.
        Assert.Equal(["Gore", "Sexual Violence", "Loli", "Incest", "Shota"], profile.redTags);
        Assert.Equal(AvatarSource.app, profile.avatarSource);
        // avatarPath is kept relative to the home folder, which is why it is joined onto
        // PhoneRun.Home here.
        Assert.True(File.Exists(Path.Combine(PhoneRun.Home, profile.avatarPath)));

        var page = (ProfilePage)device.Shown();
        // Typing into the page's only Entry saves the name, shows a toast and renames the creator
        // of the Недавние folder as well.
        device.Type(page.All<Entry>().Single(), "Вася");
        Assert.True(PhoneRun.Showed("toast: Новое имя сохранено"));
        Assert.Equal("Вася", Saved().userName);
        Assert.Equal("Вася", Saved().folders["Недавние"].creatorName);

        device.Tap(page.Button("Удалить профиль"));
        // Choose answers the confirmation by its button text and then settles the UI, so the
        // farewell popup is already up.
        device.Choose("Да, удалить!");
        // Start cleared Screen.Popups, so Assert.Single fails if any popup other than the farewell
        // one is shown.
        var farewell = Assert.Single(Screen.Popups);
        Assert.Contains(farewell.All<Label>(), label => label.Text.StartsWith("Прощайте, Вася."));
        Assert.Equal("unknown", Saved().userName);
        // The placeholder of the same Entry shows the default name, so the open page is refreshed
        // without being reopened.
        Assert.Equal("unknown", page.All<Entry>().Single().Placeholder);
    }

    [Fact]
    public void DeletedProfileKeepsTheDownloadedTitles()
    {
        var device = PhoneRun.StartUser();
        var title = DownloadTests.OpenGarden(device);
        device.Tap(title.All<CheckBox>().First());
        device.Tap(title.Button("Скачать"));
        // Await pumps the phone's main thread until the modal pop completes, so the title page is
        // gone before the next tap.
        device.Await(title.Navigation.PopModalAsync());

        device.Tap(device.Shown().Button("Удалить профиль"));
        device.Choose("Да, удалить!");

        // Deletion keeps the titles of Сохраненные, both in App.profile and in the rewritten file.
        Assert.Equal("sakura-garden", Assert.Single(App.profile.folders["Сохраненные"].titles).id);
        Assert.Equal("sakura-garden", Assert.Single(Saved().folders["Сохраненные"].titles).id);
    }

    [Fact]
    public void EmptyProfileFileGivesAFreshProfile()
    {
        PhoneRun.StartUser();
        // An empty file is written after the first start; the restart below keeps the home folder,
        // so the app must replace it with a default profile.
        File.WriteAllText(ProfileManager.savePath, "");

        var device = PhoneRun.Start(fresh: false);

        Assert.IsType<ProfilePage>(device.Shown());
        Assert.Equal("unknown", Saved().userName);
    }

    [Fact]
    public void EmptyOrUnchangedNameIsNotSaved()
    {
        var device = PhoneRun.StartUser();
        var entry = device.Shown().All<Entry>().Single();
        // With the file deleted, any save would be visible: if either typing wrote the profile,
        // the file would exist again.
        File.Delete(ProfileManager.savePath);

        device.Type(entry, "");
        // An empty name and a name equal to the current one are both rejected.
        device.Type(entry, "unknown");

        Assert.False(PhoneRun.Showed("toast: Новое имя сохранено"));
        Assert.False(File.Exists(ProfileManager.savePath));
    }

    [Fact]
    public void AvatarComesFromDefaultsFromStorageAndFromGravatar()
    {
        var device = PhoneRun.StartUser();
        var page = (ProfilePage)device.Shown();

        device.Tap(page.avatar);
        device.Choose("Стандартные аватарки");
        // The defaults page shows its avatars as ImageButtons in one FlexLayout; the last card is
        // the one saved as avatar3.png.
        var card = (ImageButton)device.CurrentPage.All<FlexLayout>().Single().Children.Last();
        device.Tap(card);
        Assert.Same(page, device.Shown());
        // The image source holds the absolute path, while the profile keeps only the file name.
        Assert.Equal(Path.Combine(PhoneRun.Home, "avatar3.png"), ((FileImageSource)page.avatar.ImageSource).File);
        Assert.Equal("avatar3.png", Saved().avatarPath);

        string picture = Path.Combine(Directory.CreateDirectory(Path.Combine(PhoneRun.Home, "Pictures")).FullName, "photo.png");
        // Three bytes are enough, since only the copy is checked: the picked file is copied into
        // home under its own name and the previous avatar3.png is removed.
        File.WriteAllBytes(picture, [1, 2, 3]);
        device.Tap(page.avatar);
        device.Choose("Выбрать с устройства");
        // The picker waits on Pending; setting its result finishes the pick, and Settle lets the
        // app's continuation copy the file.
        device.FilePicker.Pending.SetResult(picture);
        device.Ui.Settle();
        Assert.Equal(AvatarSource.storage, Saved().avatarSource);
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(PhoneRun.Home, "photo.png")));
        Assert.False(File.Exists(Path.Combine(PhoneRun.Home, "avatar3.png")));

        // The avatar file cannot be written where a folder of its name stands: an alert, no crash.
        Directory.CreateDirectory(Path.Combine(PhoneRun.Home, "cover.png"));
        device.Tap(page.avatar);
        device.Choose("Выбрать с устройства");
        device.FilePicker.Pending.SetResult(Path.Combine(PhoneDevice.Web.DataFolder, "mangadex", "covers", "sakura-garden", "cover.png"));
        device.Ui.Settle();
        // The failure is shown as an alert, which must be dismissed with Ok before the avatar can
        // be tapped again.
        Assert.StartsWith("alert: Ошибка: System.UnauthorizedAccessException", Screen.Messages.Last());
        device.Choose("Ok");

        device.Tap(page.avatar);
        device.Choose("Gravatar");
        // With no Gravatar email saved, choosing Gravatar ends at a dialog and the source stays
        // storage.
        device.Choose("ок");
        Assert.Equal(AvatarSource.storage, Saved().avatarSource);

        device.Tap(page.Button("Интеграции"));
        // The email is trimmed before it is saved, but its case is kept.
        device.Type(device.CurrentPage.All<Entry>().Single(), " Me@Example.com ");
        Assert.Equal("Me@Example.com", Saved().integrations.gravatar.email);
        device.Tap(device.CurrentPage.Button("Закрыть"));
        device.Tap(page.avatar);
        device.Choose("Gravatar");
        device.Choose("ок");
        Assert.Equal(AvatarSource.gravatar, Saved().avatarSource);

        // After a restart that keeps home, the page builds a GravatarImageSource from the saved
        // source; its URI carries the default-image query d=mp.
        device = PhoneRun.Start(fresh: false);
        var gravatar = (GravatarImageSource)((ProfilePage)device.Shown()).avatar.ImageSource;
        Assert.Equal("https://www.gravatar.com/avatar/2e0d5407ce8609047b8255c50405d7b1?d=mp", gravatar.Uri.ToString());
    }

    [Fact]
    public void LinksOpenTheBrowser()
    {
        var device = PhoneRun.StartUser();
        device.Tap(device.Shown().All<ImageButton>().Single());
        device.Tap(device.Shown().Button("Настройки"));
        device.Tap(device.CurrentPage.Button("MangaDex"));

        // Both openings are looked for in the Screen.Messages log, so the order of the taps does
        // not matter to these asserts.
        Assert.True(PhoneRun.Showed("browser: https://github.com/cymedor/DOTAKU"));
        Assert.True(PhoneRun.Showed("browser: https://mangadex.org/"));
    }
}
