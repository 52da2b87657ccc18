// The MangaDex part of the web-service stand-ins: the API (search, chapters grouped into volumes, the pages of a
// chapter) and its uploads (covers and pages), from data/mangadex.
using System.Collections.Specialized;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace WebApis;

public partial class Server
{
    private JArray Chapters() => JArray.Parse(File.ReadAllText(Data("mangadex", "chapters.json")));

    private JObject Manga(string file, NameValueCollection query)
    {
        var manga = JObject.Parse(File.ReadAllText(file));
        string id = (string)manga["id"];
        manga["attributes"]["availableTranslatedLanguages"] = new JArray(Chapters().Where(chapter => (string)chapter["manga"] == id)
            .Select(chapter => (string)chapter["translatedLanguage"]).Distinct());
        if (!(query.GetValues("includes[]") ?? []).Contains("cover_art"))
            foreach (var relationship in manga["relationships"]) ((JObject)relationship).Remove("attributes");
        return manga;
    }

    private static double Number(string value) => double.TryParse(value, CultureInfo.InvariantCulture, out var number) ? number : double.MaxValue;

    private object MangaDex(string[] path, NameValueCollection query)
    {
        switch (path)
        {
            case ["ping"]:
                return "pong";
            case ["manga"]:
                string title = query["title"] ?? "";
                var ratings = query.GetValues("contentRating[]") ?? ["safe", "suggestive", "erotica"];
                var languages = query.GetValues("availableTranslatedLanguage[]");
                var found = Directory.GetFiles(Data("mangadex", "manga"), "*.json").Order().Select(file => Manga(file, query))
                    .Where(manga => ((JObject)manga["attributes"]["title"]).PropertyValues().Any(name => ((string)name).Contains(title, StringComparison.OrdinalIgnoreCase)))
                    .Where(manga => ratings.Contains((string)manga["attributes"]["contentRating"]))
                    .Where(manga => languages == null || manga["attributes"]["availableTranslatedLanguages"].Values<string>().Any(languages.Contains))
                    .ToList();
                // Every match comes back in one response, with limit set to the match count; the
                // real API caps results with its limit and offset parameters, which are ignored
                // here.
                return new JObject { ["result"] = "ok", ["response"] = "collection", ["data"] = new JArray(found), ["limit"] = found.Count, ["offset"] = 0, ["total"] = found.Count };
            case ["manga", var mangaId, "aggregate"]:
                var wanted = query.GetValues("translatedLanguage[]");
                // Newest first: the highest volume, and in it the highest chapter, comes first.
                var volumes = new JObject();
                foreach (var volume in Chapters().Where(chapter => (string)chapter["manga"] == mangaId && (wanted == null || wanted.Contains((string)chapter["translatedLanguage"])))
                             .GroupBy(chapter => (string)chapter["volume"] ?? "none").OrderByDescending(group => Number(group.Key)))
                {
                    var chapters = new JObject();
                    foreach (var chapter in volume.OrderByDescending(chapter => Number((string)chapter["chapter"])))
                        chapters[(string)chapter["chapter"]] = new JObject { ["chapter"] = chapter["chapter"], ["id"] = chapter["id"], ["others"] = new JArray(), ["count"] = 1 };
                    volumes[volume.Key] = new JObject { ["volume"] = volume.Key, ["count"] = chapters.Count, ["chapters"] = chapters };
                }
                return new JObject { ["result"] = "ok", ["volumes"] = volumes };
            case ["at-home", "server", var chapterId]:
                var pages = Chapters().FirstOrDefault(chapter => (string)chapter["id"] == chapterId)?["pages"];
                if (pages == null) return null;
                return new JObject
                {
                    ["result"] = "ok",
                    ["baseUrl"] = Address + "/uploads",
                    ["chapter"] = new JObject { ["hash"] = chapterId, ["data"] = pages, ["dataSaver"] = pages }
                };
            default:
                return null;
        }
    }

    // Uploads: /data/{hash}/{file} and /data-saver/{hash}/{file} (pages), /covers/{mangaId}/{file} with its
    // .256.jpg and .512.jpg thumbnails.
    private byte[] Uploads(string[] path)
    {
        string file = path switch
        {
            ["data" or "data-saver", var hash, var page] => Data("mangadex", "pages", hash, page),
            ["covers", var mangaId, var cover] => Data("mangadex", "covers", mangaId, cover.Replace(".256.jpg", "").Replace(".512.jpg", "")),
            _ => null
        };
        return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
    }
}
