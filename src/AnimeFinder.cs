/*
 * Lets the user pick an image, uploads it as a multipart form to a reverse image search endpoint,
 * and turns the JSON reply into a NotificationPopup. PickAndSearchAnimeAsync does the upload and
 * passes the body to ParseAnimeResult, which hands the first match to CreateNotify for a title
 * lookup through AnilistAPI. Each of the three methods catches its own exceptions and returns a
 * popup instead, so callers always get a NotificationPopup.
 */
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using cymedor;
using Anilist.Api;

public static class AnimeFinder
{
    /// <summary>
    /// The base address comes from the TRACEMOE_API environment variable, or a built-in default if
    /// it is unset. It is read once at type initialisation, so later changes to the variable have
    /// no effect.
    /// </summary>
    private static readonly string ApiUrl = (Environment.GetEnvironmentVariable("TRACEMOE_API") ?? "https://api.trace.moe") + "/search?cutBorders=1";

    public static async Task<NotificationPopup> PickAndSearchAnimeAsync()
    {
        try
        {
            var file = await Microsoft.Maui.Storage.FilePicker.PickAsync(new Microsoft.Maui.Storage.PickOptions
            {
                FileTypes = Microsoft.Maui.Storage.FilePickerFileType.Images,
                PickerTitle = "Выберите изображение"
            });

            // A null result means the picker was dismissed without a choice.
            if (file is null)
            {
                return new NotificationPopup("А где?", "Файл не выбран.");
            }

            // These using declarations keep the client, form and file stream alive until the
            // method returns, so the stream stays open through PostAsync.
            using var client = new HttpClient();

            using var form = new MultipartFormDataContent();
            using var fileStream = File.OpenRead(file.FullPath);
            using var fileContent = new StreamContent(fileStream);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");

            // The file is uploaded under the form field "image" with the picked file's own name.
            form.Add(fileContent, "image", file.FileName);

            var response = await client.PostAsync(ApiUrl, form);
            if (!response.IsSuccessStatusCode)
            {
                // On a non-success status only the status code name is shown, and the body is not
                // read.
                return new NotificationPopup("Ошибка", response.StatusCode.ToString());
            }

            var jsonResponse = await response.Content.ReadAsStringAsync();
            return await ParseAnimeResult(jsonResponse);
        }
        catch (Exception ex)
        {
            return new NotificationPopup("Произошла ошибка", ex.Message);
        }
    }

    private static async Task<NotificationPopup> ParseAnimeResult(string jsonResponse)
    {
        try
        {
            var jObject = JObject.Parse(jsonResponse);
            // The "as" cast yields null if "result" is missing or not an array, which leads to the
            // not-found popup.
            var results = jObject["result"] as JArray;

            if (results != null && results.Count > 0)
            {
                // Only the first entry of the array is used.
                var firstResult = results[0];

                return await CreateNotify(firstResult);
            }
            else
            {
                return new NotificationPopup("Результат", "Аниме не найдено.");
            }
        }
        catch (Exception ex)
        {
            return new NotificationPopup("Ошибка обработки JSON", $"{ex.Message}\n{jsonResponse}");
        }
    }
    private static async Task<NotificationPopup> CreateNotify(JToken data)
    {
        try
        {
            // Any exception here, including a failed title lookup, is shown in the popup, as in the
            // search itself.
            var anilistTitle = await AnilistAPI.GetTitleByIdAsync((string)data["anilist"]);

            // Fallback order is English, then romaji, then native title, then the match's
            // "filename", then a fixed placeholder. For example, an empty English title with
            // romaji "X" gives "X".
            string title = !string.IsNullOrWhiteSpace(anilistTitle.EnglishTitle)
                ? anilistTitle.EnglishTitle
                : !string.IsNullOrWhiteSpace(anilistTitle.RomajiTitle)
                ? anilistTitle.RomajiTitle
                : !string.IsNullOrWhiteSpace(anilistTitle.NativeTitle)
                ? anilistTitle.NativeTitle
                : !string.IsNullOrWhiteSpace(data["filename"]?.ToString())
                ? data["filename"]?.ToString()
                : "Неизвестно";

            string episode = data["episode"].ToString();
            // For episode 3 of a 12-episode title this gives "3 из 12, " followed by the format.
            if(anilistTitle.Episodes.HasValue)
                episode+=$" из {anilistTitle.Episodes}, {anilistTitle.Format}";

            // A missing similarity shows as 0. P1 renders 0.9234 as about 92.3%, with the exact
            // form depending on the current culture.
            double similarity = data["similarity"]?.ToObject<double>() ?? 0;
            // "from" is treated as seconds, so 75 is shown as 00:01:15.
            string screenshotTime = TimeSpan.FromSeconds((long)data["from"]).ToString();
            var image = data["image"].ToString();

            return new NotificationPopup("Результат", $"Название: {title}\nСерия: {episode}\nТочность: {similarity:P1}\nОтрывок: {screenshotTime}", image);
        }
        catch (Exception e) { return new NotificationPopup("Произошла ошибка", e.Message); }
    }
}
