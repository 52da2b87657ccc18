namespace MangaDex
{
    /// <summary>
    /// A title as MangaDex gives it; the fields the app reads.
    /// </summary>
    public class Manga
    {
        public string id;
        public MangaAttributes attributes;
        public List<Relationship> relationships = new List<Relationship>();
    }

    public class MangaAttributes
    {
        public Dictionary<string, string> title;
        public List<string> availableTranslatedLanguages = new List<string>();
        public List<Tag> tags = new List<Tag>();
    }

    public class Tag
    {
        public string id;
        public TagAttributes attributes;
    }

    public class TagAttributes
    {
        public Dictionary<string, string> name;
    }

    /// <summary>
    /// The cover is the relationship of type cover_art; its attributes come when the request includes it.
    /// </summary>
    public class Relationship
    {
        public string id;
        public string type;
        public RelationshipAttributes attributes;
    }

    public class RelationshipAttributes
    {
        public string fileName;
    }

    public class VolumesResponse
    {
        public Dictionary<string, VolumeData> volumes;
    }

    public class VolumeData
    {
        public string volume;
        public Dictionary<string, ChapterData> chapters;
    }

    public class ChapterData
    {
        public string id;
        public string chapter;
    }

    public class ChapterResponse
    {
        public string baseUrl;
        public ChapterPages chapter;
    }

    public class ChapterPages
    {
        public string hash;
        public List<string> data;
        public List<string> dataSaver;
    }
}
