/*
 * Shows one MangaDex title. Online it shows the cover and a checkbox for each chapter; offline it
 * shows only a cover saved on the device. Checked chapters are passed by id to MangaChapterSaver
 * for download, and the reader opens from a button, or by itself when isAutoOpenReader is on.
 */
using cymedor.Animator;
using cymedor.Enums;
using MangaDex;
using MangaDex.Api;

namespace cymedor;

public partial class TitlePage : ContentPage
{
    private Manga manga;
    /// <summary>
    /// Maps each chapter checkbox to its chapter id; DownloadChapters reads the checked ones from
    /// here.
    /// </summary>
    private Dictionary<CheckBox, string> chapterChoices = new Dictionary<CheckBox, string>();

    public TitlePage(Manga manga)
    {
        InitializeComponent();
        this.manga = manga;
        titleLabel.Text = manga.attributes.title.First().Value;

        // Offline, or with MangaDex unreachable as the reader checks it, the page shows what lies on the
        // device: a downloaded title's cover.
        string localCover = App.settings.storage.savePath + "/Manga/" + titleLabel.Text + "/cover.png";
        // CheckHealthy blocks until MangaDex answers its ping, so the constructor waits for that
        // request.
        if (App.isOnline && MangaDexApi.CheckHealthy())
        {
            // LoadOnlineInfo is not awaited, but every MangaDexApi call it awaits returns an
            // already completed task, so the covers and chapter list are filled before the
            // constructor continues.
            LoadOnlineInfo();
        }
        else if (File.Exists(localCover))
        {
            // The saved cover is looked up under the displayed title, at
            // savePath/Manga/<title>/cover.png.
            cover.Source = fullscreenCoverImage.Source = ImageSource.FromFile(localCover);
        }

        Animations.ShowTitlePageBlocks(coverBlock);
        Animations.ShowTitlePageBlocks(chaptersBlock);

        if (App.settings.customization.isAutoOpenReader)
        {
            // Runs once this page is on the screen.
            Dispatcher.Dispatch(() => OpenReader(this, EventArgs.Empty));
        }
    }

    private async void LoadOnlineInfo()
    {
        cover.Source = await MangaDexApi.GetMangaCoverLink(manga, CoverSizes.medium);
        fullscreenCoverImage.Source = await MangaDexApi.GetMangaCoverLink(manga, CoverSizes.original);

        VolumesResponse volumesResponse = await MangaDexApi.GetMangaVolumesAsync(manga, MangaDexApi.GetChaptersLanguage(manga));

        // Both loops reverse the dictionaries' enumeration order, so the list shows the volumes
        // and chapters of the answer from last to first.
        foreach (VolumeData volume in volumesResponse.volumes.Values.Reverse())
        {
            foreach (ChapterData chapter in volume.chapters.Values.Reverse())
            {
                CheckBox choice = new CheckBox { Color = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].primary) };
                chapterChoices[choice] = chapter.id;
                chaptersLayout.Add(new HorizontalStackLayout
                {
                    choice,
                    new Label { Text = "Том " + volume.volume + "   Глава " + chapter.chapter, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].secondary) }
                });
            }
        }
        // The download button appears only after the chapter list is built, so it stays as the
        // XAML sets it when offline.
        downloadButton.IsVisible = true;
    }

    private void DownloadChapters(object sender, EventArgs e)
    {
        // Passes the ids of the checked boxes; with nothing checked, the list is empty.
        MangaChapterSaver.SaveManga(manga, this, chapterChoices.Where(choice => choice.Key.IsChecked).Select(choice => choice.Value).ToList());
    }

    private async void CloseDownloadStatus(object sender, EventArgs e)
    {
        await Animations.ToggleDownloadStatusPanel(downloadStatusView);
    }

    private async void ToggleFullscreenCover(object sender, TappedEventArgs e)
    {
        await Animations.ToggleFullscreenCover(fullscreenCover, fullscreenCoverImage);
    }

    private async void OpenReader(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new NewMangaViewerPage(manga));
    }

    private async void ClosePage(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
