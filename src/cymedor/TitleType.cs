namespace cymedor
{
    /// <summary>
    /// Определить, к какому типу относится произведение.
    /// </summary>
    public enum TitleType
    {
        /// <summary>
        /// Manga is 0, the default of an uninitialised TitleType. An unset field therefore reads as
        /// Manga, not as "unknown".
        /// </summary>
        Manga,
        Anime,
        Fanfic
    }
}
