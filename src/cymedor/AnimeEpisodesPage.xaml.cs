/*
 * Builds a page that lists an anime's episodes, with a header giving the runtime and one card per
 * episode. The constructor keeps the player host, fills the header, then adds the cards one at a
 * time in the order of the episodes dictionary's values. Each card's watch button joins that host
 * with the best available HLS path and opens the link outside the app.
 */
using Android.Content;
using Anilibria;
using Anilibria.Api;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;

namespace cymedor;

public partial class AnimeEpisodesPage : ContentPage
{
	private string host; 

	public AnimeEpisodesPage(Anime anime)
	{
		InitializeComponent();
		host = anime.player.host;
		FillHeader(anime);
		FillEpisodesList(anime.player.episodes.Values.ToList());
	}

	private async void FillHeader(Anime anime)
	{
		// Total minutes is length times episodes. For example, 12 episodes of 24 minutes give 288,
		// which is shown as 4 hours 48 minutes (288/60 and 288%60).
		int length = (anime.type.length ?? 1) * (anime.type.episodes ?? 0);

		// The summary is shown only when both counts are known and positive; otherwise the whole
		// info frame is hidden.
		if((anime.type.length??0) > 0 && (anime.type.episodes??0) > 0)
		{
			episodesInfo.Text = $"Тайтл содержит {anime.type.episodes} серий по {anime.type.length} минут.";
			estimatedInfo.Text = $"Примерное время просмотра: {length/60} часа(-ов) {length % 60} минут.";
		}
		else
		{
			episodesInfoFrame.IsVisible = false;
		}
	}

	private async void FillEpisodesList(List<EpisodeData> episodes)
	{
		foreach(var item in episodes)
		{
			// Each card is awaited before the next is added, so the list keeps the input order.
			episodesList.Add(await CreateEpisodeCard(item));
		}
	}

	private async Task<Frame> CreateEpisodeCard(EpisodeData episode) 
	{
		Label text = new()
		{
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			Margin = 2,
			WidthRequest = 165,
			LineBreakMode = LineBreakMode.TailTruncation,
			Text = "Серия " + episode.episode.ToString() + ": " + episode.name
		};

		Image previewImage = new()
		{
			WidthRequest = 100,
			Source = AnilibriaApi.host + episode.preview
		};

		Button button = new()
		{
			Text = "Смотреть",
			HorizontalOptions = LayoutOptions.EndAndExpand,
			Margin = 5,
			CornerRadius = 10,
			VerticalOptions = LayoutOptions.Center
		};


        button.Clicked += async (sender, e) =>
		{
			string url = "https://" + host;

			// Picks the highest quality present: FHD, then HD, and falls back to SD without
			// checking it.
			if (episode.hls[VideoQuality.fhd] != null)
			{
				url += episode.hls[VideoQuality.fhd];
            }
			else if (episode.hls[VideoQuality.hd] != null)
			{
                url += episode.hls[VideoQuality.hd];
            }
			else 
			{
                url += episode.hls[VideoQuality.sd];
            }

           
            Uri link = new Uri(url);
         
            // On Android an ActionView intent with the HLS playlist MIME type passes the stream to
            // an app that handles that type; other platforms open the URL through the default
            // launcher.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(Android.Net.Uri.Parse(url), "application/vnd.apple.mpegurl");
                Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.StartActivity(intent);
            }
            else
            {
                await Launcher.Default.OpenAsync(url);
            }
        };

        StackLayout resolutionMarks = new()
		{
			Orientation = StackOrientation.Horizontal,
			Margin = 5
		};

        // Adds one coloured badge for each quality whose path is non-null, in the order FHD, HD,
        // SD.
        if (episode.hls[VideoQuality.fhd] != null)
		{
            resolutionMarks.Add(await CreateResolutionMark("FHD", Colors.Orange));
        }
        if (episode.hls[VideoQuality.hd] != null)
        {
			resolutionMarks.Add(await CreateResolutionMark("HD", Colors.Blue));
        }
        if (episode.hls[VideoQuality.sd] != null)
        {
			resolutionMarks.Add(await CreateResolutionMark("SD", Colors.Gray));
        }

        StackLayout container = new()
        {
            Children = { text, resolutionMarks }
        };

        StackLayout layout = new()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Orientation = StackOrientation.Horizontal,
			Children = { previewImage, container, button }
		};

		// The card's fill and border use the tertiary and primary hex colours of the theme chosen
		// in the app settings.
		return new Frame()
		{
			BackgroundColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].tertiary),
			Padding = 0,
			Margin = new Thickness(7, 2),
			Content = layout,
			BorderColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].primary)
		};
	}

	private async Task<Button> CreateResolutionMark(string quality, Color color)
	{
        return new()
        {
            Text = quality,
            FontSize = 13,
            BackgroundColor = color,
            Padding = new Thickness(5, 0.5),
            Margin = new Thickness(2, 0.5),
            MinimumWidthRequest = 1,
            MinimumHeightRequest = 1,
            CornerRadius = 3
        };
    }
	
}
