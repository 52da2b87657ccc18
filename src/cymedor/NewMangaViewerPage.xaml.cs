/*
 * Shows a manga chapter as a scrolling list of page images, taken either from MangaDex over the
 * network or from chapter folders saved under the storage path, and lets the reader change
 * chapters, zoom and pan. The constructor picks the source: when online and the API reports
 * healthy it fetches volumes and the current chapter, otherwise it builds the chapter list from
 * saved folders. contentList holds one entry per chapter, and historyData.contentIndex is the
 * position in it that the picker, next-chapter loading and the saved profile all use.
 * isChapterProcessing blocks overlapping loads, and the picker's change handler is detached during
 * a load and attached again afterwards. Pinch, pan and double tap change Content's scale and
 * translation, and _xOffset and _yOffset carry the offset from one gesture to the next.
 */
using CSharpShellCore;
using MangaDex;
using MangaDex.Api;
using cymedor.Animator;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace cymedor;

public partial class NewMangaViewerPage : ContentPage
{
    private Manga manga;
    private VolumesResponse volumesResponse;
    private ChapterResponse chapterResponse;

    /// <summary>
    /// Reading position for this title, taken from App.profile.mangaHistoryData or added to it; its
    /// contentIndex is the index into contentList of the chapter being shown.
    /// </summary>
    private MangaHistoryData historyData;

    /// <summary>
    /// Page count of the chapter loaded last; the scroll handler and the scroll-to-chapter step
    /// subtract it from imagesSource.Count to find where that chapter's pages begin when earlier
    /// pages stay in the list.
    /// </summary>
    private int totalPagesCounter = 0;
    /// <summary>
    /// Set while a chapter loads; the picker handler and LoadNextChapter return at once while it is
    /// true.
    /// </summary>
    private bool isChapterProcessing;
    private bool isEnded = false;
    
    public NewMangaViewerPage(Manga manga)
	{
        this.manga = manga;
        
        InitializeComponent();
        MonitorConnection();
        
        // Reading from the API needs both App.isOnline and a passing health check; if either
        // fails, saved chapters are read instead.
        if (App.isOnline && MangaDexApi.CheckHealthy())
        {
            GetFirstInfo();
            
            PrepareCollectionView();
            PrepareChaptersPicker();
            FillObservableCollection(false);
        }
        else
        {
            // History must be known before the list, picker and pages, because the picker selects
            // historyData.contentIndex and FillObservableCollection opens that chapter.
            CheckHistory();
            
            PrepareCollectionView();
            PrepareContentList();
            
            PrepareChaptersPicker();
            
            FillObservableCollection(true);
        }
        
        SetupMenu();
    }

    /// <summary>
    /// One entry per chapter in reading order; picker item i matches entry i, because
    /// PrepareChaptersPicker builds its titles from this list.
    /// </summary>
    List<ContentData> contentList = new List<ContentData>();
    /// <summary>
    /// Items of the CollectionView, one ImageSource per page; pages of several chapters build up
    /// here unless shouldClear empties it before a new chapter.
    /// </summary>
    ObservableCollection<ImageSource> imagesSource = new ObservableCollection<ImageSource>();

    /// <summary>
    /// Zoom state for Content: the scale reached so far, the scale when the gesture began, and the
    /// translation kept after a pinch, pan or double tap ends.
    /// </summary>
    double _currentScale = 1;
    double _startScale = 1;
    double _xOffset = 0;
    double _yOffset = 0;
    
    /// <summary>
    /// Turns eco mode on when a change leaves the device without Wi-Fi while App.isOnline is set,
    /// and turns it off whenever Wi-Fi is among the profiles.
    /// </summary>
    private void MonitorConnection()
    {
        Connectivity.ConnectivityChanged += (sender, e) =>
        {
            if (App.isOnline && !e.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                ecoModeSwitcher.IsToggled = true;
            }
            
            else if (e.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                ecoModeSwitcher.IsToggled = false;
            }
        };
    }
    
    /// <summary>
    /// With auto loading on, the next-chapter button is hidden and the picker expands into its
    /// space; the page counter reads 0 until the first scroll.
    /// </summary>
    private void SetupMenu()
    {
        currentPage.Text = "0";
        
        nextChapterButton.IsVisible = !App.settings.mangaReaderOptions.isAutoLoader;

        if (!nextChapterButton.IsVisible)
        {
            chaptersPicker.HorizontalOptions = LayoutOptions.StartAndExpand;
        }
    }
    
    /// <summary>
    /// Uses Russian when the manga lists it among its translated languages, otherwise English; if
    /// reading that attribute throws, Russian is kept.
    /// </summary>
    private async void GetFirstInfo()
    {
        Console.WriteLine("Беру первую информацию...");
        Enums.Languages language = Enums.Languages.ru;
        
        try
        {
            if (!manga.attributes.availableTranslatedLanguages.Contains("ru"))
            {
                language = Enums.Languages.en;
            }
        }
        catch
        {
        }
        
        // Volumes must be set before PrepareContentList, which builds entries from the API
        // response only when volumesResponse is not null.
        volumesResponse = await MangaDexApi.GetMangaVolumesAsync(manga, language);
        CheckHistory();
        
        PrepareContentList();
        
        // Fetches the chapter at the saved position; only entries built from the API response
        // carry a chapter id.
        chapterResponse = await MangaDexApi.GetMangaChapter(contentList[historyData.contentIndex].chapter.id);
    }
    
    /// <summary>
    /// Loads the saved position for this manga, or creates one at index 0 and registers it, then
    /// adds the title to the named folder and saves the profile.
    /// </summary>
    private void CheckHistory()
    {
        Console.WriteLine("Проверяю, открывался ли тайтл до этого...");

        if (App.profile.mangaHistoryData.ContainsKey(manga.id))
        {
            historyData = App.profile.mangaHistoryData[manga.id];
        }
        else
        {
            historyData = new MangaHistoryData { contentIndex = 0 };
            App.profile.mangaHistoryData[manga.id] = historyData;
        }
        
        FolderSystem.AddTitleInFolder("Недавние", manga);
        App.profile.SaveProfile();
    }

    private void PrepareContentList()
    {
        Console.WriteLine("Готовлю список контента...");

        // Online with the API reachable, GetFirstInfo has fetched the volumes; otherwise (offline, or
        // the API's health check failed) the chapters are the downloaded ones.
        if (volumesResponse != null)
        {
            // Volumes and their chapters are both enumerated in reverse of the response's order,
            // and the picker lists them in that order.
            foreach (var volumeData in volumesResponse.volumes.Reverse())
            {
                foreach (var chapter in volumeData.Value.chapters.Reverse())
                {
                    contentList.Add(new ContentData
                    {
                        volume = volumeData.Value,
                        chapter = chapter.Value
                    });
                }
            }
        }
        else
        {
            string savePath = App.settings.storage.savePath + "/Manga/" + manga.attributes.title.First().Value;

            // Offline, each subfolder of the title folder is one volume and each of its subfolders
            // is one chapter, named by number and taken in that order, as online; chapter ids are not
            // available here.
            foreach (string folder in (Directory.Exists(savePath) ? Directory.GetDirectories( savePath ) : []).OrderBy(FolderNumber))
            {
                string volumeNumber = new DirectoryInfo(folder).Name;
            
                Console.WriteLine(folder + "\n" + volumeNumber);

                // The volume path is rebuilt from its name, which gives the same folder that was
                // enumerated.
                foreach (string chapter in Directory.GetDirectories(savePath + "/" + volumeNumber).OrderBy(FolderNumber))
                {
                    DirectoryInfo chapterDir = new DirectoryInfo(chapter);
                    string chapterNumber = chapterDir.Name;
                
                    Console.WriteLine(chapter);
                    Console.WriteLine(chapterNumber);

                    contentList.Add(new ContentData
                    {
                        volume = new VolumeData
                        {
                            volume = volumeNumber
                        },
                        chapter = new ChapterData
                        {
                            chapter = chapterNumber
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Sort key from a folder or file name read as an invariant-culture number, so "10" sorts after
    /// "2" and "1.5" falls between 1 and 2; names that do not parse get double.MaxValue and go
    /// last.
    /// </summary>
    private static double FolderNumber(string folder) =>
        double.TryParse(new DirectoryInfo(folder).Name, System.Globalization.CultureInfo.InvariantCulture, out double number) ? number : double.MaxValue;

    /// <summary>
    /// Adds the pages of the chapter at historyData.contentIndex to imagesSource, from disk or from
    /// chapterResponse, sets the page totals, attaches the picker handler again, then scrolls to
    /// the start of the list or of the new chapter's pages.
    /// </summary>
    private async Task FillObservableCollection(bool isFromLocalStorage)
    {
        try
        {
            isChapterProcessing = true;
            
            if (isFromLocalStorage)
            {
                string path;
                
                // Falls back to the first downloaded chapter, and the history and the picker with it;
                // an empty list shows an error and closes the page, because no chapter can be opened.
                if (contentList.ElementAtOrDefault(historyData.contentIndex) != null)
                {
                    path = App.settings.storage.savePath + "/Manga/" + manga.attributes.title.First().Value + "/" + contentList[historyData.contentIndex].volume.volume + "/" 
                           + contentList[historyData.contentIndex].chapter.chapter;
                }
                else if (contentList.Count > 0)
                {
                    historyData.contentIndex = 0;
                    chaptersPicker.SelectedIndex = 0;
                    path = App.settings.storage.savePath + "/Manga/" + manga.attributes.title.First().Value + "/" + contentList.First().volume.volume + "/" 
                           + contentList.First().chapter.chapter;
                }
                else
                {
                    await DisplayAlert("Ошибка", "Похоже, что нет загруженных глав.", "ОК");
                    await Navigation.PopModalAsync();
                    return;
                }

                // Pages are saved as 0.png … N.png and are taken in that number's order.
                foreach (var image in Directory.GetFiles( path ).OrderBy(image => FolderNumber(System.IO.Path.GetFileNameWithoutExtension(image))))
                {
                    imagesSource.Add(ImageSource.FromFile(image));
                }

                // The total counts every file in the chapter folder.
                totalPages.Text = Directory.GetFiles(path).Count().ToString();
                totalPagesCounter = Directory.GetFiles(path).Count();
                
                isChapterProcessing = false;
                chaptersPicker.SelectedIndexChanged += ChaptersPickerSelectedIndexChanged;
            }
            else
            {
                // Page links are fetched one at a time on a worker thread, each awaited before the
                // next, so pages keep their order; the eco switch is read for each page.
                for (int i = 0; i < chapterResponse.chapter.data.Count; i++)
                {
                    imagesSource.Add(await Task.Run(async () => await MangaDexApi.GetPageLink(chapterResponse, i, ecoModeSwitcher.IsToggled)));
                }

                totalPages.Text = chapterResponse.chapter.data.Count.ToString();
                totalPagesCounter = chapterResponse.chapter.data.Count;
                chaptersPicker.SelectedIndexChanged += ChaptersPickerSelectedIndexChanged;
            
                if (historyData.contentIndex < contentList.Count - 1)
                {
                    isChapterProcessing = false;
                }
            }
            
            // With shouldClear the list holds only this chapter, so its first item is this
            // chapter's first page.
            if (App.settings.mangaReaderOptions.shouldClear)
            {
                collectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: true);
            }
            else
            {
                if (totalPagesCounter > 3) // если картинок в главе меньше 3, то листаем только в пределах самой главы
                {
                    // Index of the new chapter's first page: with 20 pages already listed and a
                    // 15-page chapter, Count is 35 and 35 − 15 = 20.
                    collectionView.ScrollTo(imagesSource.Count - totalPagesCounter, position: ScrollToPosition.Start);
                }
            }

            isChapterProcessing = false;
        }
        catch (Exception ex)
        {
            // The lock is cleared before the alert is awaited.
            UnlockChapterLoading();
            await DisplayAlert("Ошибка.", "Отправьте код ошибки разработчику:\n\n" + ex.ToString(), "ok");
        }
    }

    /// <summary>
    /// A failed load must not leave the reader locked: the flag is cleared and the picker handler
    /// is attached once again (exactly once, wherever the load stopped).
    /// </summary>
    private void UnlockChapterLoading()
    {
        isChapterProcessing = false;
        chaptersPicker.SelectedIndexChanged -= ChaptersPickerSelectedIndexChanged;
        chaptersPicker.SelectedIndexChanged += ChaptersPickerSelectedIndexChanged;
    }

    /// <summary>
    /// Binds imagesSource, takes layout and reading direction from the settings, and builds each
    /// page as an Image carrying zoom, pan and tap gestures.
    /// </summary>
    private async void PrepareCollectionView()
    {
        Console.WriteLine("Готовлю вид...");
        collectionView.ItemsSource = imagesSource;
        // A threshold of 0 raises the remaining-items event only when the last item is reached.
        collectionView.RemainingItemsThreshold = 0;

        collectionView.ItemsLayout = App.settings.mangaReaderOptions.isVertical == true ? LinearItemsLayout.Vertical : LinearItemsLayout.Horizontal;
        collectionView.FlowDirection = App.settings.mangaReaderOptions.isRightToLeft == true ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        collectionView.ItemTemplate = new DataTemplate(() =>
        {
            Image image = new Image()
            {
                MinimumHeightRequest = 500,
                MaximumHeightRequest = 2000
            };

            if (App.settings.mangaReaderOptions.isVertical)
            {
                // The border setting becomes space between pages along the scroll axis: above and
                // below in vertical mode, left and right in horizontal mode.
                image.Margin = new Thickness(0, App.settings.mangaReaderOptions.imageBorders);  
            }
            else
            {
                image.Margin = new Thickness(App.settings.mangaReaderOptions.imageBorders, 0);  
            }

            var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };

            // Source is bound to the image's own BindingContext, which the CollectionView sets to
            // that item's ImageSource.
            image.SetBinding(Image.SourceProperty, new Binding("BindingContext", source: RelativeBindingSource.Self));
           
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            image.GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            image.GestureRecognizers.Add(panGesture);

            var doubleTap = new TapGestureRecognizer() { NumberOfTapsRequired = 2 };
            doubleTap.Tapped += DoubleTapped;
            image.GestureRecognizers.Add(doubleTap);

            // A single tap toggles the menu while a double tap zooms, both on the same image.
            tapGestureRecognizer.Tapped += ToggleMenu;
            image.GestureRecognizers.Add(tapGestureRecognizer);
          
            return image;
        });

        this.collectionView.Scrolled += async (object? sender, ItemsViewScrolledEventArgs e) =>
        {
            // Page number within the current chapter: with Count 35, totalPagesCounter 15 and last
            // visible index 24, it shows 24 + 1 − 20 = 5.
            this.currentPage.Text = (e.LastVisibleItemIndex + 1 - (imagesSource.Count - totalPagesCounter)).ToString();

            // Any scroll hides the menu while it is showing.
            if (header.IsVisible == true)
            {
                await Animations.ToggleReaderMenu(header, footer);
            }
        };
    }

    /// <summary>
    /// Titles follow contentList's order, so a picker index is also a contentList index; the saved
    /// position is selected here.
    /// </summary>
    private void PrepareChaptersPicker()
    {
        Console.WriteLine("Готовлю пикер глав...");
        List<string> chapterTitles = new List<string>();

        foreach (ContentData data in contentList)
        {
            chapterTitles.Add("Том: " + data.volume.volume + "   Глава: " + data.chapter.chapter);
        }
            
        chaptersPicker.ItemsSource = chapterTitles;
        chaptersPicker.SelectedIndex = historyData.contentIndex;
    }
    
    /// <summary>
    /// Replaces the shown pages with the picked chapter: it clears the list, fetches from the API
    /// only when no saved folder exists, then fills, scrolls to the top and saves the profile.
    /// </summary>
    private async void ChaptersPickerSelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (isChapterProcessing == true)
            {
                return;
            }
            
            isChapterProcessing = true;
            // Detached so that SelectedIndex changes made during the load do not start it again;
            // FillObservableCollection or UnlockChapterLoading attaches it again.
            chaptersPicker.SelectedIndexChanged -= ChaptersPickerSelectedIndexChanged;
            historyData.contentIndex = chaptersPicker.SelectedIndex;
            
            imagesSource.Clear();
            
            Toast.MakeText("Глава " + contentList[historyData.contentIndex].chapter.chapter + " загружается...", Toast.ToastLength.Short).Show();

            bool isInLocalStorage = Directory.Exists(App.settings.storage.savePath + "/Manga/" + manga.attributes.title.First().Value + "/" + contentList[historyData.contentIndex].volume.volume + "/"
                                          + contentList[historyData.contentIndex].chapter.chapter);

            if (isInLocalStorage == false)
            {
                // SelectedIndex equals historyData.contentIndex at this point, as it was copied
                // just above.
                chapterResponse = await Task.Run(async () => await MangaDexApi.GetMangaChapter(contentList[chaptersPicker.SelectedIndex].chapter.id));
            }
            
            await FillObservableCollection(isInLocalStorage);        
           
            collectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: true);
            await App.profile.SaveProfile();
        }
        catch (Exception ex)
        {
            UnlockChapterLoading();
            await DisplayAlert("Ошибка.", "Отправьте код ошибки разработчику:\n\n" + ex.ToString(), "ok");
        }
    }

    /// <summary>
    /// Only turning eco mode on is announced; page loading reads the switch state itself.
    /// </summary>
    private void EcoModeToggled(object sender, ToggledEventArgs e)
    {
        if (ecoModeSwitcher.IsToggled == true)
        {
            Toast.MakeText("Экономия трафика включена", Toast.ToastLength.Short).Show();
        }
    }

    private async void ToggleMenu(object sender, EventArgs e)
    {
        await Animator.Animations.ToggleReaderMenu(header, footer);
    }

    /// <summary>
    /// Moves historyData.contentIndex forward by one and adds that chapter's pages, replacing the
    /// old ones when shouldClear is set.
    /// </summary>
    private async void LoadNextChapter(object sender, EventArgs e)
    {
        try
        {
            // The folder of the next chapter (the current one's after the last) decides how the next
            // chapter is loaded.
            ContentData nextContent = contentList.ElementAtOrDefault(historyData.contentIndex + 1) ?? contentList[historyData.contentIndex];
            bool isInLocalStorage = Directory.Exists(App.settings.storage.savePath + "/Manga/" + manga.attributes.title.First().Value + "/" + nextContent.volume.volume + "/"
                                                         + nextContent.chapter.chapter);
            
            // Offline, only a next chapter already on disk can be opened.
            if (App.isOnline == false && isInLocalStorage == false)
            {
                Toast.MakeText("Отсутствует подключение к интернету", Toast.ToastLength.Short).Show();
                return;
            }
            
            if (isChapterProcessing == true)
            {
                return;
            }

            isChapterProcessing = true;
            Console.WriteLine("Загружаю следующую страницу...");

            if (historyData.contentIndex < contentList.Count - 1)
            {
                chaptersPicker.SelectedIndexChanged -= ChaptersPickerSelectedIndexChanged;
                
                if (App.settings.mangaReaderOptions.shouldClear)
                {
                    imagesSource.Clear();
                }
                
                if (isInLocalStorage == false)
                {
                    // The index is raised inside the call, so both the fetched chapter and the
                    // saved position are the next one.
                    chapterResponse = await Task.Run(async () => await MangaDexApi.GetMangaChapter(contentList[++historyData.contentIndex].chapter.id));
                }
                else
                {
                    ++historyData.contentIndex;
                }

                // The picker follows the new position while its handler is detached, so this does
                // not start a second load.
                chaptersPicker.SelectedIndex = historyData.contentIndex;
                Toast.MakeText("Глава " + contentList[historyData.contentIndex].chapter.chapter + " загружается...", Toast.ToastLength.Short).Show();
                await FillObservableCollection(isInLocalStorage);
                await App.profile.SaveProfile();
            }
            else
            {
                // The end toast is shown once; after that, further calls return silently with the
                // processing flag cleared.
                if (isEnded == true)
                {
                    isChapterProcessing = false;
                    return;
                }
                
                Toast.MakeText("Конец", Toast.ToastLength.Short).Show();
                isChapterProcessing = false;
                isEnded = true;
            }
        }
        catch (Exception ex)
        {
            UnlockChapterLoading();
            await DisplayAlert("Ошибка.", "Отправьте код ошибки разработчику:\n\n" + ex.ToString(), "ok");
        }
    }

    /// <summary>
    /// Forwards to LoadNextChapter only when the auto-loader option is on.
    /// </summary>
    private void AutoLoadNextChapter(object sender, EventArgs e)
    {
        if(App.settings.mangaReaderOptions.isAutoLoader == true)
        {
            LoadNextChapter(sender, e);
        }
    }

    private void Pinched(object sender, EventArgs e)
    {
        Toast.MakeText("Pinched", Toast.ToastLength.Short).Show();
    }

    /// <summary>
    /// Zooms Content around the pinch point; the anchor stays at the top-left and the translation
    /// moves the content so the pinched spot stays under the fingers.
    /// </summary>
    private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        switch (e.Status)
        {
            case GestureStatus.Started:
                _startScale = Content.Scale;
                Content.AnchorX = 0;
                Content.AnchorY = 0;
                break;

            case GestureStatus.Running:
                // Each update adds (e.Scale − 1) times the start scale: from 1 with e.Scale 1.1
                // the scale becomes 1.1; it never drops below 1.
                _currentScale += (e.Scale - 1) * _startScale;
                _currentScale = Math.Max(1, _currentScale);

                // These turn ScaleOrigin, relative to the view, into a fraction of the content's
                // unscaled size, allowing for the offset it already has.
                double renderedX = Content.X + _xOffset;
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * _startScale);
                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                double renderedY = Content.Y + _yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * _startScale);
                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                double targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
                double targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);

                // Translation stays between −size × (scale − 1) and 0, so the zoomed content
                // always covers the view: width 400 at scale 2 allows X from −400 to 0.
                Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (_currentScale - 1)));
                Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (_currentScale - 1)));
                Content.Scale = _currentScale;
                break;

            case GestureStatus.Completed:
                // Offsets are stored only on completion, and the next gesture starts from them.
                _xOffset = Content.TranslationX;
                _yOffset = Content.TranslationY;
                break;
        }
    }
    
    /// <summary>
    /// Double taps alternate between zooming in and going back to scale 1.
    /// </summary>
    private bool _secondDoubleTap = false;
    
    public async void DoubleTapped(object? sender, TappedEventArgs e)
    {
        // Ten steps of 2^0.1 each double the scale, since 2^(0.1 × 10) = 2, with 10 ms between
        // steps.
        double multiplicator = Math.Pow(2, 0.1);

        _startScale = Content.Scale;
        Content.AnchorX = 0;
        Content.AnchorY = 0;

        for (var i = 0; i < 10; i++)
        {
            // On the reset tap every step sets the scale to 1, so the reset takes effect on the
            // first step and the others repeat it.
            if (_secondDoubleTap == false)
            {
                _currentScale *= multiplicator;
            }
            else
                _currentScale = 1;

            double renderedX = Content.X + _xOffset;
            
            double deltaX = renderedX / Width;
            double deltaWidth = Width / (Content.Width * _startScale);
            // Same math as a pinch, centred on the middle of the view (0.5, 0.5).
            double originX = (0.5 - deltaX) * deltaWidth;

            double renderedY = Content.Y + _yOffset;
            double deltaY = renderedY / Height;
            double deltaHeight = Height / (Content.Height * _startScale);
            double originY = (0.5 - deltaY) * deltaHeight;

            double targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
            double targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);

            Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (_currentScale - 1)));
            Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (_currentScale - 1)));
            Content.Scale = _currentScale;

            // Wait
            await Task.Delay(10);
        }
        _secondDoubleTap = !_secondDoubleTap;

        _xOffset = Content.TranslationX;
        _yOffset = Content.TranslationY;

    }

    /// <summary>
    /// Pans zoomed content and does nothing at scale 1.
    /// </summary>
    public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
        if (Content.Scale == 1)
            return;

        switch (e.StatusType)
        {
            case GestureStatus.Running:
                // The gesture distance is multiplied by the page's own Scale, not Content.Scale.
                double newX = e.TotalX * Scale + _xOffset;
                double newY = e.TotalY * Scale + _yOffset;

                double realWidth = Content.Width * Content.Scale;
                double realHeight = Content.Height * Content.Scale;

                // An axis can move only when the zoomed content is larger than the main page along
                // it; otherwise its translation is set to 0.
                bool canMoveHorizontal = realWidth > Microsoft.Maui.Controls.Application.Current.MainPage.Width;
                bool canMoveVertical = realHeight > Microsoft.Maui.Controls.Application.Current.MainPage.Height;

                if (canMoveHorizontal)
                {
                    // With a main page 400 wide and zoomed width 800, minX is −(800 − 200) = −600
                    // and maxX is min(200, 400) = 200.
                    double minX = (realWidth - Microsoft.Maui.Controls.Application.Current.MainPage.Width / 2) * -1d;
                    double maxX = Math.Min(Microsoft.Maui.Controls.Application.Current.MainPage.Width / 2, realWidth / 2);
                    if (newX < minX)
                        newX = minX;
                    if (newX > maxX)
                        newX = maxX;
                }
                else
                    newX = 0;

                if (canMoveVertical)
                {
                    double minY = (realHeight - Microsoft.Maui.Controls.Application.Current.MainPage.Height / 2) * -1d;
                    double maxY = Math.Min(Microsoft.Maui.Controls.Application.Current.MainPage.Height / 2, realHeight / 2);
                    if (newY < minY)
                        newY = minY;
                    if (newY > maxY)
                        newY = maxY;
                }
                else
                    newY = 0;

                Content.TranslationX = newX;
                Content.TranslationY = newY;
                break;

            case GestureStatus.Completed:
                _xOffset = Content.TranslationX;
                _yOffset = Content.TranslationY;
                break;
            // Any status other than the four listed throws.
            default:
                throw new ArgumentOutOfRangeException();
            case GestureStatus.Started:
            case GestureStatus.Canceled:
                break;
        }
    }

    private async void HideStorageManager(object? sender, TappedEventArgs e)
    {
    }
    
    /// <summary>
    /// Closes this modal page and returns true, so the default back handling does not run as well.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        Navigation.PopModalAsync();
        return true;
    }
}
