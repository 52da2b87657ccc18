namespace Github
{
    /// <summary>
    /// The fields of GitHub's latest-release answer that the app reads.
    /// </summary>
    public class ReleaseData
    {
        public string tag_name;
        public string body;
    }
}
