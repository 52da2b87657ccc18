namespace MangaDex.StaticData
{
    /// <summary>
    /// Статус выпуска публикации.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Выходит.
        /// </summary>
        ongoing,

        /// <summary>
        /// Закончено.
        /// </summary>
        completed,

        /// <summary>
        /// Приостановлено.
        /// </summary>
        hiatus,

        /// <summary>
        /// Отменено.
        /// </summary>
        cancelled
    }
}
