using cymedor;
using MangaDex;
using MangaDex.Api;
using Newtonsoft.Json;
using Phone;

namespace Tests;

public class DownloadTests
{
    internal static TitlePage OpenGarden(PhoneDevice device, Manga manga = null)
    {
        // A caller may pass a changed manga, as the test on a title leaving the Manga folder does.
        manga ??= Garden(device);
        device.Shown().Navigation.PushModalAsync(new TitlePage(manga));
        device.Ui.Settle();
        return (TitlePage)device.CurrentPage;
    }

    private static Manga Garden(PhoneDevice device) => device.Await(MangaDexApi.SearchMangaAsync("garden")).Single();

    private static string Saved(params string[] path) => Path.Combine([App.settings.storage.savePath, "Manga", .. path]);

    [Fact]
    public void ChosenChaptersAreDownloadedForReadingOffline()
    {
        var device = PhoneRun.StartUser();
        var title = OpenGarden(device);
        var choices = title.All<CheckBox>().ToList();
        // The check boxes follow the chapter list, vol 1 ch 1, vol 1 ch 2, vol 2 ch 3, so the
        // first and third pick chapters 1 and 3.
        device.Tap(choices[0]);
        device.Tap(choices[2]);

        device.Tap(title.Button("Скачать"));

        Assert.True(title.downloadStatusView.IsVisible);
        Assert.Equal("Загрузка завершена!", title.downloadHeader.Text);
        Assert.Equal("3", title.downloadTotalProgress.Text);
        // Chapters 1 and 3 in the data hold two pages each, so four pages are downloaded.
        Assert.Equal("4", title.downloadedPages.Text);
        Assert.True(title.downloadCloseButton.IsVisible);
        // Pages are saved renumbered from zero, so garden-3's 1.png and 2.png on the server become
        // 0.png and 1.png.
        Assert.Equal(["0.png", "1.png"], Directory.GetFiles(Saved("Sakura Garden", "2", "3")).Select(Path.GetFileName).Order());
        Assert.True(File.Exists(Saved("Sakura Garden", "1", "1", "1.png")) && File.Exists(Saved("Sakura Garden", "cover.png")));
        Assert.False(Directory.Exists(Saved("Sakura Garden", "1", "2")));
        Assert.Equal("sakura-garden", JsonConvert.DeserializeObject<Manga>(File.ReadAllText(Saved("Sakura Garden", "data.json"))).id);
        // The profile is read back from its file, so the title must have been both added to
        // Сохраненные and written to disk.
        Assert.Equal("sakura-garden", Assert.Single(JsonConvert.DeserializeObject<Profile>(File.ReadAllText(ProfileManager.savePath)).folders["Сохраненные"].titles).id);

        device.Tap(title.downloadCloseButton);
        Assert.False(title.downloadStatusView.IsVisible);

        // With the device network off, reading must come from the files just written.
        device.Network.Set(false);
        device.Tap(title.Button("Читать"));
        Assert.All(MangaTests.Pages((NewMangaViewerPage)device.CurrentPage), page => Assert.StartsWith(Saved("Sakura Garden", "1", "1"), page));
    }

    [Fact]
    public void OfflineReaderPastTheDownloadedChaptersGoesOnFromTheFirstOne()
    {
        var device = PhoneRun.StartUser();
        var title = OpenGarden(device);
        // Reading first and picking the third chapter, vol 2 ch 3, leaves the history at a chapter
        // position before anything is downloaded.
        device.Tap(title.Button("Читать"));
        var picker = device.CurrentPage.FindByName<Picker>("chaptersPicker");
        picker.SelectedIndex = 2;
        device.Ui.Settle();
        device.Await(device.CurrentPage.Navigation.PopModalAsync());
        var choices = title.All<CheckBox>().ToList();
        device.Tap(choices[0]);
        device.Tap(choices[2]);
        device.Tap(title.Button("Скачать"));

        device.Network.Set(false);
        device.Tap(title.Button("Читать"));
        var reader = (NewMangaViewerPage)device.CurrentPage;
        picker = reader.FindByName<Picker>("chaptersPicker");
        // Offline only two chapters are on disk, so the reader starts at the first downloaded one
        // instead of the remembered third position.
        Assert.Equal(0, picker.SelectedIndex);
        device.Tap(reader.FindByName<Button>("nextChapterButton"));

        // No error dialog appears, and the next chapter is the downloaded vol 2 ch 3.
        Assert.Null(device.Dialog);
        Assert.Equal(1, picker.SelectedIndex);
        Assert.StartsWith(Saved("Sakura Garden", "2", "3"), MangaTests.Pages(reader).Last());
    }

    [Fact]
    public void TitleWithoutRussianDownloadsItsEnglishChapters()
    {
        var device = PhoneRun.StartUser();
        // English content must be on for the English-only title to be found and its chapters
        // offered.
        App.settings.specials.isEnglishContentEnabled = true;
        var title = OpenGarden(device, device.Await(MangaDexApi.SearchMangaAsync("knight")).Single());
        device.Tap(title.All<CheckBox>().Single());

        device.Tap(title.Button("Скачать"));

        Assert.Equal(["0.png", "1.png"], Directory.GetFiles(Saved("Sakura Knight", "1", "1")).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void FailedDownloadEndsOnThePanelAndIsNotSaved()
    {
        var device = PhoneRun.StartUser();
        var title = OpenGarden(device);
        device.Tap(title.All<CheckBox>().First());

        // With garden-1's second page removed, its request gets a 404 after the first page is
        // saved, hence one downloaded page and nothing added to Сохраненные.
        PhoneRun.WithoutData("mangadex/pages/garden-1/2.png", () => device.Tap(title.Button("Скачать")));

        Assert.Equal("Ошибка загрузки!", title.downloadHeader.Text);
        Assert.Equal("1", title.downloadedPages.Text);
        Assert.True(title.downloadCloseButton.IsVisible);
        Assert.Empty(App.profile.folders["Сохраненные"].titles);

        device.Tap(title.downloadCloseButton);
        PhoneDevice.Web.Online = false;
        device.Tap(title.Button("Скачать"));
        Assert.Contains("503", title.downloadTips.Text);
        Assert.True(title.downloadCloseButton.IsVisible);
    }

    [Fact]
    public void TitleThatWouldLeaveTheMangaFolderIsRefused()
    {
        var device = PhoneRun.StartUser();
        var manga = Garden(device);
        // Joined as it stands, this title would put the folder above Manga; the download must
        // create nothing, neither outside nor inside the Manga folder.
        manga.attributes.title["en"] = "../x";
        var title = OpenGarden(device, manga);
        device.Tap(title.All<CheckBox>().First());

        device.Tap(title.Button("Скачать"));

        Assert.False(Directory.Exists(Path.Combine(App.settings.storage.savePath, "x")));
        // GetFileSystemEntries throws on a missing folder, so this also requires the Manga folder
        // to exist, empty.
        Assert.Empty(Directory.GetFileSystemEntries(Saved()));
        Assert.True(title.downloadCloseButton.IsVisible);
        Assert.Empty(App.profile.folders["Сохраненные"].titles);
    }

    [Fact]
    public void ExistingPageIsSkippedOnlyWhenTheNextOneExistsToo()
    {
        var device = PhoneRun.StartUser();
        // Both pages of chapter 1 exist beforehand as the single byte 9: the first is kept because
        // the second exists, while the second is fetched again because no page follows it.
        Directory.CreateDirectory(Saved("Sakura Garden", "1", "1"));
        File.WriteAllBytes(Saved("Sakura Garden", "1", "1", "0.png"), [9]);
        File.WriteAllBytes(Saved("Sakura Garden", "1", "1", "1.png"), [9]);
        var title = OpenGarden(device);
        device.Tap(title.All<CheckBox>().First());

        device.Tap(title.Button("Скачать"));

        Assert.Equal([9], File.ReadAllBytes(Saved("Sakura Garden", "1", "1", "0.png")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(PhoneDevice.Web.DataFolder, "mangadex/pages/garden-1/2.png")), File.ReadAllBytes(Saved("Sakura Garden", "1", "1", "1.png")));
    }
}
