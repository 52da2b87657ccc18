using Newtonsoft.Json;

namespace Anilibria
{
    /// <summary>
    /// A title as the Anilibria API (v3) gives it; the fields the app reads.
    /// </summary>
    public class Anime
    {
        public int id;
        public AnimeNames names;
        public Dictionary<PosterSize, Poster> posters;
        public AnimeType type;
        public Player player;
    }

    public class AnimeNames
    {
        public string ru;
        public string en;
    }

    public class Poster
    {
        public string url;
    }

    /// <summary>
    /// Episode count and length in minutes; either may be unknown.
    /// </summary>
    public class AnimeType
    {
        public int? episodes;
        public int? length;
    }

    public class Player
    {
        public string host;

        [JsonProperty("list")]
        public Dictionary<string, EpisodeData> episodes;
    }

    /// <summary>
    /// hls holds a stream path for every quality, null where the episode lacks it.
    /// </summary>
    public class EpisodeData
    {
        public int episode;
        public string name;
        public string preview;
        public Dictionary<VideoQuality, string> hls;
    }
}
