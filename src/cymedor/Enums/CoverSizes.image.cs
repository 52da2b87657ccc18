namespace cymedor.Enums
{
    /// <summary>
    /// original is 0 and the default. Values follow declaration order, not size, so comparing
    /// members numerically does not rank sizes.
    /// </summary>
    public enum CoverSizes
    {
        /// <summary>
        /// Исходный размер
        /// </summary>
        original,

        /// <summary>
        /// Маленькая миниатюра
        /// </summary>
        small,

        /// <summary>
        /// Миниатюра
        /// </summary>
        medium
    }
}
