namespace MangaDex.StaticData
{
    /// <summary>
    /// Возрастные рейтинги произведений.
    /// </summary>
    public enum ContentRating
    {
        /// <summary>
        /// Безопасные
        /// </summary>
        safe,

        /// <summary>
        /// Откровенные
        /// </summary>
        suggestive,

        /// <summary>
        /// Эротические
        /// </summary>
        erotica,

        /// <summary>
        /// Порнографические
        /// </summary>
        pornographic
    }
}
