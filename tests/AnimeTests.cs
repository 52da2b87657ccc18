using Anilibria;
using CommunityToolkit.Maui.Views;
using cymedor;
using Phone;
using Stubs;

namespace Tests;

public class AnimeTests
{
    private static Page Search(PhoneDevice device)
    {
        var tabs = (TabbedPage)device.CurrentPage;
        tabs.CurrentPage = tabs.Children.OfType<SearchPage>().Single();
        device.Type(device.Shown().All<Entry>().Single(), "sakura");
        return device.Shown();
    }

    private static AnimeEpisodesPage OpenAnime(PhoneDevice device, string name)
    {
        // The card is picked by its single label's text, so two cards with the same title would
        // make Single throw.
        device.Tap(Search(device).All<Frame>().Single(card => card.All<Label>().Single().Text == name));
        return (AnimeEpisodesPage)device.CurrentPage;
    }

    private static string Found(PhoneDevice device, string picture)
    {
        device.Tap(device.Shown().Button("Найти аниме по кадру"));
        // The picker's pending task is completed with the path; an empty path stands for no file
        // chosen.
        device.FilePicker.Pending.SetResult(picture);
        device.Ui.Settle();
        // Screen.Popups gathers every popup shown, so the last one is the answer to this search.
        Popup popup = Screen.Popups.Last();
        popup.Close();
        return popup.FindByName<Label>("message").Text;
    }

    [Fact]
    public void EpisodesShowTheirInfoCardsAndBadgesAndPlay()
    {
        var device = PhoneRun.StartUser();
        var page = OpenAnime(device, "Цветение сакуры");
        // 12 episodes of 23 minutes make 276 minutes, shown in the next label as 4 hours 36
        // minutes.
        Assert.Equal("Тайтл содержит 12 серий по 23 минут.", page.FindByName<Label>("episodesInfo").Text);
        Assert.Equal("Примерное время просмотра: 4 часа(-ов) 36 минут.", page.FindByName<Label>("estimatedInfo").Text);
        var episodes = page.FindByName<VerticalStackLayout>("episodesList").Cast<Frame>().ToList();
        Assert.Equal(["Серия 1: Первый цвет", "Серия 2: Лепестки"], episodes.Select(card => card.All<Label>().Single().Text));
        Assert.Equal(["FHD", "HD", "SD", "Смотреть"], episodes[0].All<Button>().Select(button => button.Text));
        Assert.Equal(Environment.GetEnvironmentVariable("ANILIBRIA_HOST") + "/storage/previews/9001-1.png", ((UriImageSource)episodes[0].All<Image>().Single().Source).Uri.ToString());

        device.Tap(episodes[0].Button("Смотреть"));
        // With FHD among the qualities, watching opens the 1080 stream; the second title, having
        // only SD, opens the 480 one.
        Assert.True(PhoneRun.Showed("intent: android.intent.action.VIEW https://cache.libria.fun/videos/9001/1/1080/index.m3u8 application/vnd.apple.mpegurl"));

        // The episodes page is modal, so popping it goes back to the search tab before the next
        // title is opened.
        device.Window.Navigation.PopModalAsync();
        page = OpenAnime(device, "Сакура в тумане");
        var sdOnly = page.FindByName<VerticalStackLayout>("episodesList").Cast<Frame>().First();
        Assert.Equal(["SD", "Смотреть"], sdOnly.All<Button>().Select(button => button.Text));
        device.Tap(sdOnly.Button("Смотреть"));
        Assert.True(PhoneRun.Showed("intent: android.intent.action.VIEW https://cache.libria.fun/videos/9002/1/480/index.m3u8 application/vnd.apple.mpegurl"));

        device.Window.Navigation.PopModalAsync();
        page = OpenAnime(device, "Сакура навсегда");
        Assert.False(page.FindByName<Frame>("episodesInfoFrame").IsVisible);
        Assert.Single(page.FindByName<VerticalStackLayout>("episodesList"));
    }

    [Fact]
    public void FrameFindsItsAnimeWithTheBestTitleKnown()
    {
        var device = PhoneRun.StartUser();
        Search(device);
        string frames = Path.Combine(PhoneDevice.Web.DataFolder, "tracemoe", "frames");

        // Each frame file is itself in the trace.moe data, so every byte matches and the
        // similarity is 1.0, shown as 100.0 %; the name shown comes from the Anilist Media of the
        // match.
        Assert.Equal("Название: Sakura Bloom\nСерия: 5 из 12, TV\nТочность: 100.0 %\nОтрывок: 00:12:35", Found(device, Path.Combine(frames, "bloom-05.png")));
        Assert.Equal("Название: Kiri no Sakura\nСерия: 1\nТочность: 100.0 %\nОтрывок: 00:01:02", Found(device, Path.Combine(frames, "mist-01.png")));
        // A MangaDex cover shares too few bytes with any frame to reach the 0.9 cutoff, so the
        // result list is empty.
        Assert.Equal("Аниме не найдено.", Found(device, Path.Combine(PhoneDevice.Web.DataFolder, "mangadex", "covers", "sakura-garden", "cover.png")));
        Assert.Equal("Файл не выбран.", Found(device, ""));
        PhoneRun.WithoutData("anilist/media.json", () =>
            Assert.Equal("Response status code does not indicate success: 500 (Internal Server Error).", Found(device, Path.Combine(frames, "bloom-05.png"))));

        PhoneDevice.Web.Online = false;
        Assert.Equal("ServiceUnavailable", Found(device, Path.Combine(frames, "bloom-05.png")));
    }
}
