/*
 * Searches Anilibria titles with one GET to the title search endpoint, carrying the escaped query
 * and a limit of 20, then maps the "list" array of the JSON answer onto Anime objects.
 */
using Newtonsoft.Json.Linq;

namespace Anilibria.Api
{
    public static class AnilibriaApi
    {
        /// <summary>
        /// Read once when the type loads; if ANILIBRIA_API is unset, the public v3 endpoint is
        /// used.
        /// </summary>
        private static readonly string apiUrl = Environment.GetEnvironmentVariable("ANILIBRIA_API") ?? "https://api.anilibria.tv/v3";

        /// <summary>
        /// The site that serves posters and episode previews; their paths are relative to it.
        /// </summary>
        public static readonly string host = Environment.GetEnvironmentVariable("ANILIBRIA_HOST") ?? "https://anilibria.tv";

        private static readonly HttpClient httpClient = new HttpClient();

        public static async Task<List<Anime>> SearchAnimeAsync(string title)
        {
            JObject answer = JObject.Parse(await httpClient.GetStringAsync(apiUrl + "/title/search?search=" + Uri.EscapeDataString(title) + "&limit=20"));
            return answer["list"].ToObject<List<Anime>>();
        }
    }
}
