namespace MangaDex.StaticData
{
    /// <summary>
    /// Демограффический признак публикации.
    /// </summary>
    public enum PublicationDemographic
    {
        /// <summary>
        /// Сёнен.
        /// </summary>
        shounen,

        /// <summary>
        /// Сёдзё.
        /// </summary>
        shoujo,

        /// <summary>
        /// Дзёсэй.
        /// </summary>
        josei,

        /// <summary>
        /// Сэйнэн.
        /// </summary>
        seinen
    }
}
