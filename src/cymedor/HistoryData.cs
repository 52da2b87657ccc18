/*
 * Holds the last volume, chapter and page reached, plus a list index.
 */
namespace cymedor
{
    public class HistoryData
    {
        public string lastVolume;
        public string lastChapter;
        public int lastPage;
        public int listIndex;
    }

}
