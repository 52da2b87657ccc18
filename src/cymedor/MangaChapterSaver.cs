/*
 * Saves a title for offline reading. SaveManga fetches the volume list, walks every chapter and
 * hands the selected pages to SaveImage, which writes them under
 * savePath/Manga/<title>/<volume>/<chapter>/ and adds their bytes to the shared static counters.
 * The TitlePage labels and progress bar are updated after each page and chapter, while a
 * dispatcher timer shows a new tip every ten seconds. IsInsideFolder checks both the title folder
 * and each chapter folder against names that resolve outside their base. After the last chapter,
 * data.json and the cover are written and the title is recorded in the profile.
 */
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.ApplicationModel;
using Plugin.Maui.Audio;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core.Views;
using System.Collections.Generic;
using System.IO;
using MangaDex.Api;
using Microsoft.Maui.Controls.Platform;
using cymedor.Tips;
using cymedor.Animator;
using Microsoft.Maui.Graphics;
using Github.Api;
using cymedor.Enums;
using Newtonsoft.Json;
using Microsoft.Maui.Dispatching;
using System;
using CSharpShellCore;

namespace cymedor
{
    /// <summary>
    /// Downloads chapters, cover and details of one title. Counters are static and start from zero
    /// with each download.
    /// </summary>
    public static class MangaChapterSaver
    {

        /// <summary>
        /// Kept as double so that the division at the progress bar is fractional: with 3 of 12
        /// chapters done the bar goes to 0.25, not 0.
        /// </summary>
        private static double downloadedChapters = 0;
        private static int downloadedPages = 0;
        /// <summary>
        /// Bytes, both downloaded and already on disk; the size label divides this by 1,000,000
        /// with integer division, so 2,500,000 bytes shows "~ 2MB".
        /// </summary>
        private static long downloadedSize = 0;

        /// <summary>
        /// Set once per download and used as the progress bar denominator.
        /// </summary>
        private static int totalChapters;
        /// <summary>
        /// Shared by every tip update to pick a random phrase.
        /// </summary>
        private static Random random = new();


        /// <summary>
        /// Only chapters whose id is in chapterIds get pages saved, but every chapter of every
        /// volume is still fetched and counted toward progress. A failed request ends the download
        /// on the status panel, and the title is not listed as saved.
        /// </summary>
        public async static void SaveManga(MangaDex.Manga manga, TitlePage page, List<string> chapterIds)
        {
            // Declared outside the try so the catch block can stop it; it is still null if the
            // failure happens before it is created.
            IDispatcherTimer timer = null;
            try
            {
            // The counters are static, so they must be reset here or they would carry over totals
            // from the previous download.
            downloadedChapters = 0;
            downloadedPages = 0;
            downloadedSize = 0;

            Toast.MakeText("Загрузка...", Toast.ToastLength.Short).Show();

            page.downloadTips.Text = "Манга будет сохранена по пути:\n" + App.settings.storage.savePath + "/Manga";

            await Animations.ToggleDownloadStatusPanel(page.downloadStatusView);

            // A failed tips request throws into the catch below, before the timer exists.
            DownloadTips tips = await LoadTipsFromServer();

            timer = Application.Current.Dispatcher.CreateTimer();
                timer.Interval = TimeSpan.FromSeconds(10);
                timer.Tick += async (s, e) =>
                {
                    await UpdateTips(page, tips);
                };
                timer.Start();

            // The same language as the reader's and the title page's.
            MangaDex.VolumesResponse volumesResponse = await MangaDexApi.GetMangaVolumesAsync(manga, MangaDexApi.GetChaptersLanguage(manga));

            // Counts chapters across all volumes, including ones not selected in chapterIds, so
            // progress reaches the total only after every chapter has been walked.
            totalChapters = await MangaDexApi.GetMangaChaptersCount(volumesResponse);

            page.downloadTotalProgress.Text = totalChapters.ToString();

            if (!Directory.Exists(App.settings.storage.savePath + "/Manga")) Directory.CreateDirectory(App.settings.storage.savePath + "/Manga");

            // The folder is named after the first entry of the title collection, and the same text
            // is passed to SaveImage, so both build the same path.
            string localPath = App.settings.storage.savePath + "/Manga/" + manga.attributes.title.First().Value;

            // Rejects titles such as "../x": with base "/s/Manga" the full path "/s/x" does not
            // start with "/s/Manga/", so nothing is written and the panel shows only the close
            // button.
            if (!IsInsideFolder(App.settings.storage.savePath + "/Manga", localPath))
            {
                Console.WriteLine("Недопустимое название манги: " + manga.attributes.title.First().Value);
                timer.Stop();
                page.downloadCloseButton.IsVisible = true;
                page.downloadPauseButton.IsVisible = false;
                return;
            }

            Console.WriteLine("Путь к локальной манге:" + localPath);

            if (!Directory.Exists(localPath)) Directory.CreateDirectory(localPath);
            // The returned stream is disposed at once so the empty marker file is not left open.
            if (!File.Exists(localPath + "/.NOMEDIA")) File.Create(localPath + "/.NOMEDIA").Dispose();

            // Volumes and chapters are walked in the reverse of the order in which the response
            // lists them.
            foreach (var volumeData in volumesResponse.volumes.Values.Reverse())
            {
                foreach (var chapterData in volumeData.chapters.Values.Reverse())
                {
                    var chapterResponse = await MangaDexApi.GetMangaChapter(chapterData.id);

                    for (int i = 0; i < chapterResponse.chapter.data.Count; i++)
                    {
                        // The selection test sits inside the page loop, so an unselected chapter
                        // still runs through its pages and refreshes the size label but saves
                        // nothing.
                        if (chapterIds.Contains(chapterData.id))
                        {
                            await SaveImage(
                            manga.attributes.title.First().Value,
                            volumeData.volume,
                            chapterData.chapter,
                            chapterResponse,
                            i);

                            // Counts the page even when SaveImage returned early because the file
                            // already existed or the chapter path was rejected.
                            page.downloadedPages.Text = (downloadedPages += 1).ToString() ?? "";
                        }

                        page.downloadedSize.Text = "~ " + (downloadedSize / 1000000).ToString() + "MB";
                    }

                    page.downloadCurrentProgress.Text = (downloadedChapters += 1).ToString() ?? ""; 
                    // Not awaited; each call starts a three-second animation toward the new
                    // fraction while the next chapter is being fetched.
                    page.downloadProgressBar.ProgressTo(downloadedChapters/totalChapters, 3000, Easing.CubicInOut);
                }
            }

            // The title's metadata and cover are written only after every chapter has finished, so
            // an interrupted download leaves pages without data.json.
            string json = JsonConvert.SerializeObject(manga);
            using HttpClient httpClient = new HttpClient();
            string coverLink = await MangaDexApi.GetMangaCoverLink(manga, CoverSizes.original);
            byte[] data = await httpClient.GetByteArrayAsync(coverLink);

            File.WriteAllText(localPath + "/data.json", json);
            File.WriteAllBytes(localPath + "/cover.png", data);

            timer.Stop();


            // Keyed by title text; a repeated download adds a duplicate entry. The folder of downloads
            // holds the title once.
            App.profile.savedManga.Add(manga.attributes.title.First().Value);
            FolderSystem.AddTitleInFolder("Сохраненные", manga);
            // Awaited so the new saved entry and folder change are written to the profile file
            // before the panel reports completion.
            await App.profile.SaveProfile();

            page.downloadCloseButton.IsVisible = true;
            page.downloadPauseButton.IsVisible = false;

            page.downloadHeader.Text = "Загрузка завершена!";
            page.downloadTips.Text = "Теперь Вы можете читать тайтл без наличия интернета.";
            }
            catch (Exception ex)
            {
                // Null-conditional because the failure may come before the timer is created.
                timer?.Stop();
                page.downloadCloseButton.IsVisible = true;
                page.downloadPauseButton.IsVisible = false;

                page.downloadHeader.Text = "Ошибка загрузки!";
                page.downloadTips.Text = ex.Message;
            }
        }


        /// <summary>
        /// When savePath is given it is used as is and the folder check is skipped; otherwise the
        /// path is built from the title, volume and chapter.
        /// </summary>
        private async static Task SaveImage(string mangaName, string volume, string chapter, MangaDex.ChapterResponse chapterResponse, int imageNumber, string savePath = null)
        {
            if (savePath == null)
            {
                string mangaPath = App.settings.storage.savePath + "/Manga/" + mangaName;
                savePath = mangaPath + "/" + volume + "/" + chapter + "/";

                if (!IsInsideFolder(mangaPath, savePath))
                {
                    Console.WriteLine("Недопустимый путь главы: " + volume + "/" + chapter);
                    // Returns without throwing, so the caller still counts this page as
                    // downloaded.
                    return;
                }
            }


            // An existing page is skipped only if the next page also exists. The highest page on
            // disk, including a chapter's last page, is always fetched and written again.
            if (File.Exists(savePath + imageNumber.ToString() + ".png"))
            {
                if (File.Exists(savePath + (imageNumber+1).ToString() + ".png"))
                {
                    downloadedSize += File.ReadAllBytes(savePath + imageNumber.ToString() + ".png").Length;
                    return;
                }
            }
                using HttpClient httpClient = new HttpClient();
                     
                // Does nothing if the folder already exists, so it is safe to call for every page.
                Directory.CreateDirectory(savePath);

                try
                {
                    // The third argument is true when HD downloading is turned off in the
                    // settings.
                    string imageUrl = await MangaDexApi.GetPageLink(chapterResponse, imageNumber, !App.settings.storage.isHdDownloading);

                        byte[] imageData = await httpClient.GetByteArrayAsync(imageUrl);
                        File.WriteAllBytes(savePath + imageNumber.ToString() + ".png", imageData);
                        downloadedSize += imageData.Length;
                }
                catch (Exception ex)
                {
                    // A missing page ends the download, so the title is not saved with a gap.
                    Console.WriteLine("Ошибка при скачивании панели: " + ex.ToString());
                    // The rethrown exception reaches SaveManga's catch, which shows its message on
                    // the panel.
                    throw;
                }


            

        }


        private static bool IsInsideFolder(string baseFolder, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // A separator is appended to the base so that a sibling such as "/s/MangaX" does not
            // pass the prefix test against "/s/Manga". A path equal to the base itself also fails.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }

        private async static Task<DownloadTips> LoadTipsFromServer()
        {
            // Any network or parse error propagates to SaveManga and ends the download.
            return JsonConvert.DeserializeObject<DownloadTips>(await GithubApi.GetCodeFromFile("https://api.github.com/repos/cymedor/DOTAKU/contents/downloadTips.json"));
        }

        private static Task UpdateTips(TitlePage page, DownloadTips tips)
        {
            
                    // The upper bound of Next is exclusive, so the index ranges from 0 to Count -
                    // 1.
                    page.downloadTips.Text = tips.phrases[random.Next(0, tips.phrases.Count)];
                    return Task.CompletedTask;

        }

    }
}
