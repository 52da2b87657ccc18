namespace cymedor
{
    /// <summary>
    /// storage is 0 and the default. An unset AvatarSource means storage, so reordering changes
    /// what an uninitialised value picks.
    /// </summary>
    public enum AvatarSource
    {
        /// <summary>
        /// Из хранилища
        /// </summary>
        storage,

        /// <summary>
        /// Из сервиса Gravatar
        /// </summary>
        gravatar,

        /// <summary>
        /// Из функционала программы
        /// </summary>
        app,
    }
}
