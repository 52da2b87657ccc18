/*
 * Groups the volume and the chapter that one content item refers to.
 */
namespace cymedor
{
    internal class ContentData
    {
        public MangaDex.VolumeData volume;
        public MangaDex.ChapterData chapter;
    }
}
