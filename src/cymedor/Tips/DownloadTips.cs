using cymedor.Enums;

namespace cymedor.Tips;

// Класс, отвечающий за подсказки, которые отображаются на загрузочном экране
public class DownloadTips
{
    /// <summary>
    /// Phrases for the loading screen in one language.
    /// </summary>
    public Languages language;
    public List<string> phrases;
}
