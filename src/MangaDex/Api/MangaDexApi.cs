using cymedor;
using cymedor.Enums;
using MangaDex.StaticData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MangaDex.Api
{
    public static class MangaDexApi
    {
        private static readonly string apiUrl = Environment.GetEnvironmentVariable("MANGADEX_API") ?? "https://api.mangadex.org";
        private static readonly string uploadsUrl = Environment.GetEnvironmentVariable("MANGADEX_UPLOADS") ?? "https://uploads.mangadex.org";

        private static readonly HttpClient httpClient = new HttpClient();

        static MangaDexApi()
        {
            // MangaDex refuses requests without a User-Agent.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("DOTAKU");
        }

        /// <summary>
        /// Blocks until the answer is in: the reader reads what these calls fill right after starting them.
        /// </summary>
        private static T Get<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(httpClient.GetStringAsync(apiUrl + path).GetAwaiter().GetResult());
        }

        public static bool CheckHealthy()
        {
            try
            {
                return httpClient.GetStringAsync(apiUrl + "/ping").GetAwaiter().GetResult() == "pong";
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        /// <summary>
        /// Titles in Russian (and English when English content is on), erotica and pornography only with NSFW on,
        /// and none that carries a red tag.
        /// </summary>
        public static async Task<List<Manga>> SearchMangaAsync(string title)
        {
            List<string> query = new List<string> { "title=" + Uri.EscapeDataString(title), "limit=20", "includes[]=cover_art", "availableTranslatedLanguage[]=" + Languages.ru };
            if (App.settings.specials.isEnglishContentEnabled) query.Add("availableTranslatedLanguage[]=" + Languages.en);

            foreach (ContentRating rating in Enum.GetValues<ContentRating>())
            {
                if (rating <= ContentRating.suggestive || App.settings.specials.isNsfwActive) query.Add("contentRating[]=" + rating);
            }

            JObject answer = JObject.Parse(await httpClient.GetStringAsync(apiUrl + "/manga?" + string.Join("&", query)));
            return answer["data"].ToObject<List<Manga>>()
                .Where(manga => !manga.attributes.tags.Any(tag => App.profile.redTags.Contains(tag.attributes.name["en"])))
                .ToList();
        }

        /// <summary>
        /// The language a title's chapters are read and downloaded in: Russian unless the title has no Russian
        /// translation, as the reader picks it.
        /// </summary>
        public static Languages GetChaptersLanguage(Manga manga)
        {
            return manga.attributes.availableTranslatedLanguages.Contains("ru") ? Languages.ru : Languages.en;
        }

        public static Task<VolumesResponse> GetMangaVolumesAsync(Manga manga, Languages language)
        {
            return Task.FromResult(Get<VolumesResponse>("/manga/" + manga.id + "/aggregate?translatedLanguage[]=" + language));
        }

        public static Task<int> GetMangaChaptersCount(VolumesResponse volumesResponse)
        {
            return Task.FromResult(volumesResponse.volumes.Values.Sum(volume => volume.chapters.Count));
        }

        public static Task<ChapterResponse> GetMangaChapter(string chapterId)
        {
            return Task.FromResult(Get<ChapterResponse>("/at-home/server/" + chapterId));
        }

        /// <summary>
        /// The data-saver form is a smaller, compressed copy of the page.
        /// </summary>
        public static Task<string> GetPageLink(ChapterResponse chapterResponse, int page, bool isDataSaver)
        {
            return Task.FromResult(isDataSaver
                ? chapterResponse.baseUrl + "/data-saver/" + chapterResponse.chapter.hash + "/" + chapterResponse.chapter.dataSaver[page]
                : chapterResponse.baseUrl + "/data/" + chapterResponse.chapter.hash + "/" + chapterResponse.chapter.data[page]);
        }

        public static Task<string> GetMangaCoverLink(Manga manga, CoverSizes size)
        {
            string fileName = manga.relationships.First(relationship => relationship.type == "cover_art").attributes.fileName;
            string sizeSuffix = size switch
            {
                CoverSizes.small => ".256.jpg",
                CoverSizes.medium => ".512.jpg",
                _ => ""
            };
            return Task.FromResult(uploadsUrl + "/covers/" + manga.id + "/" + fileName + sizeSuffix);
        }
    }
}
