namespace cymedor.Enums
{
    /// <summary>
    /// Список всех доступных в приложении языков.
    /// </summary>
    public enum Languages
    {
        /// <summary>
        /// Английский.
        /// </summary>
        en,

        /// <summary>
        /// Японский.
        /// </summary>
        ja,

        /// <summary>
        /// Русский.
        /// </summary>
        ru,

        /// <summary>
        /// Ромадзи (японский текст латиницей).
        /// </summary>
        jaro,

        /// <summary>
        /// Например, для тегов.
        /// </summary>
        any
    }
}
