namespace cymedor.Enums
{
    /// <summary>
    /// classic is 0, so a default NotifyType is a plain notification. The values depend on
    /// declaration order. Append new kinds after loading so existing numeric values stay the same.
    /// </summary>
    public enum NotifyType
    {
        /// <summary>
        /// Обычное уведомление
        /// </summary>
        /// <remarks>
        /// В переводе <c>классическое</c> уведомление
        /// </remarks>
        classic,

        /// <summary>
        /// Уведомление-выбор
        /// </summary>
        /// <remarks>
        /// В переводе уведомление-выбор
        /// </remarks>
        choice,

        /// <summary>
        /// Загрузка...
        /// </summary>
        /// <remarks>
        /// В переводе уведомление-загрузка
        /// </remarks>
        loading
    }
}
