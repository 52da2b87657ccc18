// Stand-in for the web services the app talks to (MangaDex, trace.moe, Anilist, Anilibria and GitHub), which
// these machines cannot reach: one HttpListener on 127.0.0.1 answering in the real services' JSON shapes,
// computed from the files under data/.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WebApis;

public partial class Server
{
    private readonly HttpListener listener = new();

    public string Address { get; }
    public string DataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");

    // While off, every request fails, as with no network.
    public bool Online { get; set; } = true;

    // Each service's address variable and the path it is served under.
    public static readonly Dictionary<string, string> Services = new()
    {
        ["GITHUB_API"] = "/github",
        ["MANGADEX_API"] = "/mangadex",
        ["MANGADEX_UPLOADS"] = "/uploads",
        ["TRACEMOE_API"] = "/tracemoe",
        ["ANILIST_API"] = "/anilist",
        ["ANILIBRIA_API"] = "/anilibria/v3",
        ["ANILIBRIA_HOST"] = "/anilibria-host",
    };

    public Server(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Address = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Address + "/");
        listener.Start();
        Task.Run(Listen);
    }

    // Points every address variable not already set at this server.
    public void SetAddressVariables()
    {
        foreach (var (variable, path) in Services)
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable)))
                Environment.SetEnvironmentVariable(variable, Address + path);
    }

    private async Task Listen()
    {
        while (listener.IsListening)
        {
            var context = await listener.GetContextAsync();
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        if (!Online)
        {
            Send(context, 503, "text/plain", Encoding.UTF8.GetBytes("No network"));
            return;
        }
        try
        {
            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/', 2);
            object answer = path.Length < 2 ? (path[0] == "anilist" ? Anilist(context.Request) : null) : path[0] switch
            {
                "github" => GitHub(path[1].Split('/')),
                "mangadex" => MangaDex(path[1].Split('/'), context.Request.QueryString),
                "uploads" => Uploads(path[1].Split('/')),
                "anilibria" => Anilibria(path[1].Split('/')[1..], context.Request.QueryString),
                "anilibria-host" => AnilibriaHost(path[1]),
                "tracemoe" => TraceMoe(path[1].Split('/'), context.Request),
                _ => null
            };
            switch (answer)
            {
                // Unknown routes and missing data all get this GitHub-style 404 body, whatever
                // service the path belongs to; MangaDex's own errors have another shape.
                case null: Send(context, 404, "application/json", Encoding.UTF8.GetBytes("{\"message\":\"Not Found\"}")); break;
                case byte[] file: Send(context, 200, MimeType(context.Request.Url.AbsolutePath), file); break;
                case string text: Send(context, 200, "text/plain", Encoding.UTF8.GetBytes(text)); break;
                default: Send(context, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToString())); break;
            }
        }
        catch (Exception e)
        {
            Send(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
        }
    }

    private static void Send(HttpListenerContext context, int status, string type, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    private static string MimeType(string path) => Path.GetExtension(path) switch
    {
        ".png" => "image/png",
        ".jpg" => "image/jpeg",
        ".json" => "application/json",
        _ => "application/octet-stream"
    };

    private string Data(params string[] path) => Path.Combine([DataFolder, .. path]);

    // GitHub: /repos/{owner}/{repo}/releases/latest and /repos/{owner}/{repo}/contents/{path}.
    private JObject GitHub(string[] path)
    {
        if (path.Length < 4 || path[0] != "repos") return null;
        string repo = Data("github", path[1], path[2]);
        if (path[3] == "releases" && path.Length == 5 && path[4] == "latest" && File.Exists(Path.Combine(repo, "release.json")))
        {
            var release = JObject.Parse(File.ReadAllText(Path.Combine(repo, "release.json")));
            release["html_url"] = "https://github.com/" + path[1] + "/" + path[2] + "/releases/tag/" + release["tag_name"];
            return release;
        }
        string file = Path.Combine([repo, .. path[4..]]);
        if (path[3] != "contents" || path.Length < 5 || !File.Exists(file)) return null;
        // GitHub breaks the base64 text into lines of 60 characters.
        string content = Convert.ToBase64String(File.ReadAllBytes(file));
        // Only name, path, size, encoding and content are given; GitHub's contents answer also
        // carries fields such as sha and download_url, which are absent here.
        return new JObject
        {
            ["name"] = Path.GetFileName(file),
            ["path"] = string.Join('/', path[4..]),
            ["size"] = new FileInfo(file).Length,
            ["encoding"] = "base64",
            ["content"] = string.Join('\n', content.Chunk(60).Select(chunk => new string(chunk))) + "\n"
        };
    }
}
