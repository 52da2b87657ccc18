/*
 * Reads the latest release of the DOTAKU repository and the text of repository files from the
 * GitHub REST API. GetReleaseData deserializes the release answer, and GetLatestVersion and
 * GetChangelog only pick its tag and notes from it. The GITHUB_API environment variable can
 * replace the base address.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Github.Api
{
    public static class GithubApi
    {
        private const string defaultApiUrl = "https://api.github.com";
        /// <summary>
        /// Read once, when the class is first used.
        /// </summary>
        private static readonly string apiUrl = Environment.GetEnvironmentVariable("GITHUB_API") ?? defaultApiUrl;

        private static readonly HttpClient httpClient = new HttpClient();

        static GithubApi()
        {
            // GitHub refuses requests without a User-Agent.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("DOTAKU");
        }

        public static async Task<ReleaseData> GetReleaseData()
        {
            // GetStringAsync throws HttpRequestException on a non-success status.
            string json = await httpClient.GetStringAsync(apiUrl + "/repos/cymedor/DOTAKU/releases/latest");
            return JsonConvert.DeserializeObject<ReleaseData>(json);
        }

        public static string GetLatestVersion(ReleaseData releaseData)
        {
            return releaseData.tag_name;
        }

        public static string GetChangelog(ReleaseData releaseData)
        {
            return releaseData.body;
        }

        /// <summary>
        /// Takes the address of a file in a repository's contents and gives the file's text.
        /// </summary>
        public static async Task<string> GetCodeFromFile(string url)
        {
            if (url.StartsWith(defaultApiUrl)) url = apiUrl + url.Substring(defaultApiUrl.Length);

            JObject file = JObject.Parse(await httpClient.GetStringAsync(url));
            // The content field holds the file's bytes in base64, which are decoded as UTF-8.
            // Convert.FromBase64String skips the line breaks GitHub puts in that text.
            return Encoding.UTF8.GetString(Convert.FromBase64String((string)file["content"]));
        }
    }
}
