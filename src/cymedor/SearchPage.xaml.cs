/*
 * Searches MangaDex and Anilibria for the typed title and lists both sets of results as tappable
 * cards, manga first and then anime. A card opens TitlePage or AnimeEpisodesPage. Empty input or
 * App.isOnline being false stops the search before any request. A second handler shows the popup
 * that AnimeFinder returns.
 */
using Anilibria;
using Anilibria.Api;
using CommunityToolkit.Maui.Views;
using CSharpShellCore;
using cymedor.Animator;
using cymedor.Enums;
using MangaDex;
using MangaDex.Api;

namespace cymedor;

public partial class SearchPage : ContentPage
{
    public SearchPage()
    {
        InitializeComponent();
    }

    private async void Search(object sender, EventArgs e)
    {
        // Empty or whitespace-only input does nothing, not even a message.
        if (string.IsNullOrWhiteSpace(searchEntry.Text))
        {
            return;
        }
        if (App.isOnline == false)
        {
            Toast.MakeText("Нет соединения с интернетом").Show();
            return;
        }

        searchResultLayout.Clear();
        // The first toggle shows the loading screen before the requests and the second one hides
        // it once both answers are in.
        await Animations.ToggleLoadingScreen(loadingScreen);
        List<Manga> titles = await MangaDexApi.SearchMangaAsync(searchEntry.Text);
        // The two searches run one after the other: Anilibria is asked only after MangaDex has
        // answered.
        List<Anime> animeTitles = await AnilibriaApi.SearchAnimeAsync(searchEntry.Text);
        await Animations.ToggleLoadingScreen(loadingScreen);

        // The "nothing found" label appears only when both sources return no titles.
        if (titles.Count == 0 && animeTitles.Count == 0)
        {
            searchResultLayout.Add(new Label { Text = "Ничего не найдено", TextColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].secondary) });
        }
        await Animations.ToggleSearchResultLayout(searchResultLayout);

        foreach (Manga manga in titles)
        {
            // The page is passed as a factory, so a TitlePage is built only when the card is
            // tapped, not for every result.
            Frame card = CreateTitleCard(await MangaDexApi.GetMangaCoverLink(manga, CoverSizes.small), manga.attributes.title.First().Value, () => new TitlePage(manga));
            searchResultLayout.Add(card);
            // Not awaited, so the cards animate while the loop goes on adding the next ones.
            Animations.ShowTitleCards(card);
        }
        foreach (Anime anime in animeTitles)
        {
            Frame card = CreateTitleCard(AnilibriaApi.host + anime.posters[PosterSize.small].url, anime.names.ru, () => new AnimeEpisodesPage(anime));
            searchResultLayout.Add(card);
            Animations.ShowTitleCards(card);
        }
    }

    private async void FindAnimeByFrame(object sender, EventArgs e)
    {
        this.ShowPopup(await AnimeFinder.PickAndSearchAnimeAsync());
    }

    /// <summary>
    /// Builds one result card: cover, title and a tap that pushes a fresh page from titlePage as a
    /// modal.
    /// </summary>
    private Frame CreateTitleCard(string coverLink, string title, Func<Page> titlePage)
    {
        Frame card = new Frame
        {
            // ShowTitleCards fades the card in and slides it up from here.
            Opacity = 0,
            TranslationY = 50,
            Padding = 5,
            BackgroundColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].tertiary),
            BorderColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].primary),
            Content = new HorizontalStackLayout
            {
                Spacing = 10,
                Children =
                {
                    new Image { Source = coverLink, WidthRequest = 60, HeightRequest = 90 },
                    new Label { Text = title, FontSize = 18, VerticalOptions = LayoutOptions.Center }
                }
            }
        };

        TapGestureRecognizer tap = new TapGestureRecognizer();
        tap.Tapped += async (object sender, TappedEventArgs e) => await Navigation.PushModalAsync(titlePage());
        card.GestureRecognizers.Add(tap);
        return card;
    }
}
