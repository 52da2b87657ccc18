/*
 * Fetches one anime's English, romaji and native titles, episode count and format from AniList's
 * GraphQL endpoint and maps them into an AnilistTitle. GetTitleByIdAsync posts the fixed query
 * with the id as its only variable, throws on a non-success HTTP status, and reads every field
 * from data.Media of the answer.
 */
using Newtonsoft.Json.Linq;
using System.Text;

namespace Anilist.Api
{
    public class AnilistTitle
    {
        public string EnglishTitle;
        public string RomajiTitle;
        public string NativeTitle;
        /// <summary>
        /// Null when the answer's episodes field is null, because the (int?) cast in
        /// GetTitleByIdAsync turns a JSON null into null.
        /// </summary>
        public int? Episodes;
        public string Format;
    }

    public static class AnilistAPI
    {
        private static readonly string apiUrl = Environment.GetEnvironmentVariable("ANILIST_API") ?? "https://graphql.anilist.co";

        private const string query = "query ($id: Int) { Media (id: $id, type: ANIME) { title { english romaji native } episodes format } }";

        private static readonly HttpClient httpClient = new HttpClient();

        public static async Task<AnilistTitle> GetTitleByIdAsync(string id)
        {
            // int.Parse throws FormatException on a non-numeric id before any request is sent.
            JObject request = new JObject { ["query"] = query, ["variables"] = new JObject { ["id"] = int.Parse(id) } };
            HttpResponseMessage response = await httpClient.PostAsync(apiUrl, new StringContent(request.ToString(), Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();

            JToken media = JObject.Parse(await response.Content.ReadAsStringAsync())["data"]["Media"];
            return new AnilistTitle
            {
                EnglishTitle = (string)media["title"]["english"],
                RomajiTitle = (string)media["title"]["romaji"],
                NativeTitle = (string)media["title"]["native"],
                Episodes = (int?)media["episodes"],
                Format = (string)media["format"]
            };
        }
    }
}
