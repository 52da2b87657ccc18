using cymedor;
using MangaDex;
using MangaDex.Api;
using Newtonsoft.Json;
using Phone;

namespace Tests;

public class MangaTests
{
    private static string[] Search(PhoneDevice device, string text)
    {
        var tabs = (TabbedPage)device.CurrentPage;
        tabs.CurrentPage = tabs.Children.OfType<SearchPage>().Single();
        device.Type(device.Shown().All<Entry>().Single(), text);
        return device.Shown().All<Frame>().Where(card => ((UriImageSource)card.All<Image>().Single().Source).Uri.AbsolutePath.StartsWith("/uploads/covers/"))
            .Select(card => card.All<Label>().Single().Text).ToArray();
    }

    private static TitlePage OpenGarden(PhoneDevice device)
    {
        Search(device, "garden");
        device.Tap(device.Shown().All<Frame>().First());
        // The last TitlePage in the modal stack is returned rather than CurrentPage, because with
        // isAutoOpenReader the reader is pushed on top of it.
        return device.Window.Navigation.ModalStack.OfType<TitlePage>().Last();
    }

    private static NewMangaViewerPage Read(PhoneDevice device)
    {
        device.Tap(device.CurrentPage.Button("Читать"));
        return (NewMangaViewerPage)device.CurrentPage;
    }

    internal static string[] Pages(NewMangaViewerPage reader) =>
        reader.FindByName<CollectionView>("collectionView").ItemsSource.Cast<ImageSource>()
            .Select(page => page is UriImageSource uri ? uri.Uri.AbsolutePath : ((FileImageSource)page).File).ToArray();

    private static string DownloadedChapter(string volume, string chapter, params string[] pages)
    {
        string folder = Directory.CreateDirectory(Path.Combine(App.settings.storage.savePath, "Manga", "Sakura Garden", volume, chapter)).FullName;
        foreach (string page in pages) File.WriteAllBytes(Path.Combine(folder, page), [1]);
        return folder;
    }

    [Fact]
    public void SearchHonoursRatingsLanguagesAndRedTags()
    {
        var device = PhoneRun.StartUser();
        Assert.Equal(["Sakura Garden"], Search(device, "sakura"));

        App.settings.specials.isEnglishContentEnabled = true;
        // Each setting lets one more title through: English content adds Knight, NSFW adds Nights,
        // and removing the Gore red tag adds Blood.
        Assert.Equal(["Sakura Garden", "Sakura Knight"], Search(device, "sakura"));

        App.settings.specials.isNsfwActive = true;
        Assert.Equal(["Sakura Garden", "Sakura Knight", "Sakura Nights"], Search(device, "sakura"));

        App.profile.redTags.Remove("Gore");
        Assert.Equal(["Sakura Blood", "Sakura Garden", "Sakura Knight", "Sakura Nights"], Search(device, "SAKURA"));
        Assert.Empty(Search(device, "moon"));
    }

    [Fact]
    public void TitlePageShowsCoverAndChaptersAndOpensTheReader()
    {
        var device = PhoneRun.StartUser();
        var title = OpenGarden(device);
        Assert.Contains(title.All<Label>(), label => label.Text == "Sakura Garden");
        Assert.Equal(["Том 1   Глава 1", "Том 1   Глава 2", "Том 2   Глава 3"], title.FindByName<VerticalStackLayout>("chaptersLayout").All<Label>().Select(label => label.Text));
        var cover = title.FindByName<Image>("cover");
        // The page shows the .512.jpg thumbnail, and the full-screen view below shows the original
        // cover.png.
        Assert.EndsWith("/uploads/covers/sakura-garden/cover.png.512.jpg", ((UriImageSource)cover.Source).Uri.ToString());

        device.Tap(cover);
        var fullscreen = title.FindByName<StackLayout>("fullscreenCover");
        Assert.True(fullscreen.IsVisible);
        var zoomed = Assert.IsType<PinchToZoomContainer>(Assert.Single(fullscreen.Children));
        Assert.EndsWith("/covers/sakura-garden/cover.png", ((UriImageSource)((Image)zoomed.Content).Source).Uri.ToString());
        device.Tap(fullscreen);
        Assert.False(fullscreen.IsVisible);

        Read(device);
        // Moving to the next chapter stores it in the history, so the reader opened automatically
        // below starts at garden-2.
        device.Tap(device.CurrentPage.All<Button>().Single(button => button.Text == "Следующая глава"));
        device.Window.Navigation.PopModalAsync();
        device.Window.Navigation.PopModalAsync();
        device.Ui.Settle();

        App.settings.customization.isAutoOpenReader = true;
        OpenGarden(device);
        Assert.IsType<NewMangaViewerPage>(device.CurrentPage);
        Assert.Equal(["/uploads/data/garden-2/1.png", "/uploads/data/garden-2/2.png", "/uploads/data/garden-2/3.png"], Pages((NewMangaViewerPage)device.CurrentPage));
    }

    [Fact]
    public void ReaderKeepsHistoryAndMovesThroughTheChapters()
    {
        var device = PhoneRun.StartUser();
        OpenGarden(device);
        var reader = Read(device);
        var picker = reader.FindByName<Picker>("chaptersPicker");
        var next = reader.FindByName<Button>("nextChapterButton");
        Assert.Equal(["Том: 1   Глава: 1", "Том: 1   Глава: 2", "Том: 2   Глава: 3"], picker.ItemsSource.Cast<string>());
        Assert.Equal(["/uploads/data/garden-1/1.png", "/uploads/data/garden-1/2.png"], Pages(reader));
        Assert.Equal("2", reader.FindByName<Label>("totalPages").Text);
        // Opening the reader adds the title to the Недавние folder.
        Assert.Contains(App.profile.folders["Недавние"].titles, manga => manga.id == "sakura-garden");

        device.Tap(reader.FindByName<Switch>("ecoModeSwitcher"));
        device.Tap(next);
        // Eco mode changes only pages loaded after it to data-saver links: the chapter already
        // shown keeps its full-size links, and the next chapter's pages are appended, not swapped
        // in.
        Assert.Equal(["/uploads/data/garden-1/1.png", "/uploads/data/garden-1/2.png", "/uploads/data-saver/garden-2/1.png", "/uploads/data-saver/garden-2/2.png", "/uploads/data-saver/garden-2/3.png"], Pages(reader));
        Assert.Equal(1, picker.SelectedIndex);
        // contentIndex 1 is the second chapter, and it is read back from the saved profile file,
        // so the move is written to disk at once.
        Assert.Equal(1, JsonConvert.DeserializeObject<Profile>(File.ReadAllText(ProfileManager.savePath)).mangaHistoryData["sakura-garden"].contentIndex);

        // Scrolling reaches page 3 of the five pages shown and hides the header.
        PhoneScreen.Scroll(reader.FindByName<CollectionView>("collectionView"));
        device.Ui.Settle();
        Assert.Equal("3", reader.FindByName<Label>("currentPage").Text);
        Assert.False(reader.FindByName<StackLayout>("header").IsVisible);

        // Picking a chapter replaces the list, unlike the next-chapter button, which appends; eco
        // mode still holds.
        picker.SelectedIndex = 2;
        device.Ui.Settle();
        Assert.Equal(["/uploads/data-saver/garden-3/1.png", "/uploads/data-saver/garden-3/2.png"], Pages(reader));
        device.Tap(next);
        // Vol 2 ch 3 is the last chapter, so next only shows the Конец toast.
        Assert.True(PhoneRun.Showed("toast: Конец"));

        // Neither a second tap past the end nor a failed load locks the picker.
        device.Tap(next);
        PhoneDevice.Web.Online = false;
        picker.SelectedIndex = 1;
        device.Ui.Settle();
        device.Choose("ok");
        PhoneDevice.Web.Online = true;
        picker.SelectedIndex = 0;
        device.Ui.Settle();
        Assert.Equal(["/uploads/data-saver/garden-1/1.png", "/uploads/data-saver/garden-1/2.png"], Pages(reader));
    }

    [Fact]
    public void AutoLoaderLoadsTheNextChapterAtTheEnd()
    {
        var device = PhoneRun.StartUser();
        App.settings.mangaReaderOptions.isAutoLoader = true;
        OpenGarden(device);
        var reader = Read(device);
        Assert.False(reader.FindByName<Button>("nextChapterButton").IsVisible);

        PhoneScreen.Scroll(reader.FindByName<CollectionView>("collectionView"));
        device.Ui.Settle();

        // Reaching the end of garden-1's two pages appends garden-2's three, five in all, and
        // moves the history to the second chapter.
        Assert.Equal(5, Pages(reader).Length);
        Assert.Equal(1, App.profile.mangaHistoryData["sakura-garden"].contentIndex);
    }

    [Fact]
    public void NextChapterComesFromTheNetworkWhenOnlyTheCurrentOneIsDownloaded()
    {
        var device = PhoneRun.StartUser();
        // Only vol 1 ch 1 is on disk, with one page, while the network is still on.
        DownloadedChapter("1", "1", "0.png");
        OpenGarden(device);
        var reader = Read(device);

        device.Tap(reader.FindByName<Button>("nextChapterButton"));

        Assert.EndsWith("/uploads/data/garden-2/3.png", Pages(reader).Last());
        Assert.Null(device.Dialog);
    }

    [Fact]
    public void LibraryShowsFoldersAndOpensTheirTitles()
    {
        var device = PhoneRun.StartUser();
        var tabs = (TabbedPage)device.CurrentPage;
        tabs.CurrentPage = tabs.Children.OfType<LibraryPage>().Single();
        device.Ui.Settle();
        Assert.Equal(["Недавние", "Сохраненные"], device.Shown().All<Button>().Select(button => button.Text));

        OpenGarden(device);
        Read(device);
        device.Window.Navigation.PopModalAsync();
        device.Window.Navigation.PopModalAsync();
        tabs.CurrentPage = tabs.Children.OfType<LibraryPage>().Single();
        device.Ui.Settle();
        device.Tap(device.Shown().Button("Недавние"));
        Assert.Contains(device.Shown().All<Label>(), label => label.Text == "В этой папке хранится манга, которую Вы начали читать.");

        device.Tap(device.Shown().Button("Sakura Garden"));
        Assert.IsType<TitlePage>(device.CurrentPage);
    }

    [Fact]
    public void OfflineTitleOpensFromTheLibraryAndReadsDownloadedChapters()
    {
        var device = PhoneRun.StartUser();
        Search(device, "garden");
        var manga = App.profile.folders["Недавние"].titles;
        manga.Add(JsonConvert.DeserializeObject<Manga>(File.ReadAllText(Path.Combine(PhoneDevice.Web.DataFolder, "mangadex/manga/sakura-garden.json"))));
        string chapter = DownloadedChapter("1", "1", "0.png", "1.png");
        // Chapters 1, 10 and 2 of vol 1 are made in this order; the picker below must sort them as
        // numbers, 1, 2, 10, not as text, which would give 1, 10, 2.
        DownloadedChapter("1", "10", "0.png");
        DownloadedChapter("1", "2", "0.png");
        File.WriteAllText(ProfileManager.savePath, JsonConvert.SerializeObject(App.profile));

        // Restarting with fresh false keeps the saved profile and files, and online false starts
        // the phone with no network.
        device = PhoneRun.Start(fresh: false, online: false);
        var tabs = (TabbedPage)device.CurrentPage;
        tabs.CurrentPage = tabs.Children.OfType<LibraryPage>().Single();
        device.Ui.Settle();
        device.Tap(device.Shown().Button("Недавние"));
        device.Tap(device.Shown().Button("Sakura Garden"));
        var title = (TitlePage)device.CurrentPage;
        // With no network the title page has no cover and no chapter list from MangaDex.
        Assert.Null(title.FindByName<Image>("cover").Source);
        Assert.Empty(title.FindByName<VerticalStackLayout>("chaptersLayout"));

        var reader = Read(device);
        Assert.Equal([Path.Combine(chapter, "0.png"), Path.Combine(chapter, "1.png")], Pages(reader).Order());
        Assert.Equal(["Том: 1   Глава: 1", "Том: 1   Глава: 2", "Том: 1   Глава: 10"], reader.FindByName<Picker>("chaptersPicker").ItemsSource.Cast<string>());
    }

    [Fact]
    public void ReaderWithoutMangaDexReadsTheDownloadedChaptersOrSaysThereAreNone()
    {
        var device = PhoneRun.StartUser();
        OpenGarden(device);
        PhoneDevice.Web.Online = false;

        Read(device);
        // With MangaDex unreachable and nothing downloaded, the reader gives this alert and, once
        // dismissed, leaves the title page shown.
        Assert.True(PhoneRun.Showed("alert: Ошибка: Похоже, что нет загруженных глав. [ОК]"));
        device.Choose("ОК");
        Assert.IsType<TitlePage>(device.CurrentPage);

        // Once vol 1 ch 2 is on disk, the same step reads it.
        string chapter = DownloadedChapter("1", "2", "0.png");
        Assert.Equal([Path.Combine(chapter, "0.png")], Pages(Read(device)));
    }

    [Fact]
    public void DownloadedPagesComeInTheirNumbersOrder()
    {
        var device = PhoneRun.StartUser();
        // Pages 0.png to 11.png: sorted as text, 10.png and 11.png would come right after 1.png,
        // but the reader must keep the numeric order.
        string[] pages = Enumerable.Range(0, 12).Select(page => page + ".png").ToArray();
        string chapter = DownloadedChapter("1", "1", pages);
        OpenGarden(device);
        device.Network.Set(false);

        Assert.Equal(pages.Select(page => Path.Combine(chapter, page)), Pages(Read(device)));
    }

    [Fact]
    public void PageLinksComeInFullAndDataSaverForms()
    {
        // GetPageLink joins the base address, the folder, the hash and a page name; index 1 picks
        // b.png, or b.jpg under data-saver.
        var chapter = new ChapterResponse { baseUrl = "https://node.example", chapter = new ChapterPages { hash = "h", data = ["a.png", "b.png"], dataSaver = ["a.jpg", "b.jpg"] } };

        Assert.Equal("https://node.example/data/h/b.png", MangaDexApi.GetPageLink(chapter, 1, false).Result);
        Assert.Equal("https://node.example/data-saver/h/b.jpg", MangaDexApi.GetPageLink(chapter, 1, true).Result);
    }
}
