// The anime part of the web-service stand-ins: Anilibria (title search and title by id, posters and previews),
// Anilist (a Media by id over GraphQL) and trace.moe (which frame of the data an uploaded picture is), from
// data/anilibria, data/anilist and data/tracemoe.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WebApis;

public partial class Server
{
    // Anilibria v3: /title/search?search=… and /title?id=….
    private JObject Anilibria(string[] path, NameValueCollection query)
    {
        var titles = JArray.Parse(File.ReadAllText(Data("anilibria", "titles.json")));
        switch (path)
        {
            case ["title", "search"]:
                string search = query["search"] ?? "";
                var found = titles.Where(title => ((JObject)title["names"]).PropertyValues().Any(name => ((string)name)?.Contains(search, StringComparison.OrdinalIgnoreCase) == true));
                var list = new JArray(found.Take(int.TryParse(query["limit"], out int limit) ? limit : 5));
                return new JObject { ["list"] = list, ["pagination"] = new JObject { ["pages"] = 1, ["current_page"] = 1, ["items_per_page"] = list.Count, ["total_items"] = list.Count } };
            case ["title"]:
                return (JObject)titles.FirstOrDefault(title => (string)title["id"] == query["id"]);
            default:
                return null;
        }
    }

    private byte[] AnilibriaHost(string path)
    {
        string file = Path.GetFullPath(Path.Combine(Data("anilibria"), path));
        return file.StartsWith(Path.GetFullPath(Data("anilibria"))) && File.Exists(file) ? File.ReadAllBytes(file) : null;
    }

    // Anilist GraphQL: the Media of variables.id.
    private JObject Anilist(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream);
        // The GraphQL query text is never read: only variables.id is used and the whole stored
        // Media comes back, whereas Anilist returns just the fields the query asks for.
        int id = (int)JObject.Parse(reader.ReadToEnd())["variables"]["id"];
        var media = JArray.Parse(File.ReadAllText(Data("anilist", "media.json"))).FirstOrDefault(media => (int)media["id"] == id);
        return media == null ? null : new JObject { ["data"] = new JObject { ["Media"] = media } };
    }

    // trace.moe: POST /search with the picture in the multipart field "image"; the frames of the data that are alike,
    // best first. Likeness is the share of equal bytes at equal places of the two files.
    private object TraceMoe(string[] path, HttpListenerRequest request)
    {
        if (path is ["image", var frameFile]) return File.ReadAllBytes(Data("tracemoe", "frames", Path.GetFileName(frameFile)));
        if (path is not ["search"] || request.HttpMethod != "POST") return null;

        byte[] upload = MultipartField(request, "image");
        var results = new JArray(JArray.Parse(File.ReadAllText(Data("tracemoe", "frames.json")))
            .Select(frame =>
            {
                byte[] picture = File.ReadAllBytes(Data("tracemoe", "frames", (string)frame["file"]));
                // Likeness is counted byte by byte, not with trace.moe's visual matching, so only
                // the same or a nearly identical file scores; results under 0.9 are dropped, while
                // trace.moe returns its best matches whatever their similarity.
                int same = Enumerable.Range(0, Math.Min(picture.Length, upload.Length)).Count(i => picture[i] == upload[i]);
                return new JObject
                {
                    ["anilist"] = frame["anilist"],
                    ["filename"] = frame["filename"],
                    ["episode"] = frame["episode"],
                    ["from"] = frame["from"],
                    ["to"] = frame["to"],
                    ["similarity"] = (double)same / Math.Max(picture.Length, upload.Length),
                    ["image"] = Address + "/tracemoe/image/" + frame["file"]
                };
            })
            .Where(result => (double)result["similarity"] >= 0.9)
            .OrderByDescending(result => (double)result["similarity"]));
        return new JObject { ["frameCount"] = results.Count, ["error"] = "", ["result"] = results };
    }

    private static byte[] MultipartField(HttpListenerRequest request, string name)
    {
        using var body = new MemoryStream();
        request.InputStream.CopyTo(body);
        byte[] bytes = body.ToArray();
        byte[] boundary = Encoding.ASCII.GetBytes("--" + request.ContentType.Split("boundary=")[1].Trim('"'));
        int start = 0;
        while ((start = IndexOf(bytes, boundary, start)) >= 0)
        {
            int headersEnd = IndexOf(bytes, "\r\n\r\n"u8.ToArray(), start);
            int next = IndexOf(bytes, boundary, start + boundary.Length);
            if (headersEnd < 0 || next < 0) break;
            string headers = Encoding.UTF8.GetString(bytes, start, headersEnd - start);
            if (headers.Contains("name=\"" + name + "\"") || headers.Contains("name=" + name + ";"))
                return bytes[(headersEnd + 4)..(next - 2)];
            start = next;
        }
        return [];
    }

    private static int IndexOf(byte[] bytes, byte[] part, int from) => bytes.AsSpan(from).IndexOf(part) is var i and >= 0 ? from + i : -1;
}
