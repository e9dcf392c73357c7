namespace Plugin.Sdk.Wpf.Enums
{
    /// <summary>
    /// К какому процессу привязывается окно.
    /// </summary>
    public enum ProcessAttachingType
    {
        /// <summary>
        /// К текущей сессии фронта.
        /// </summary>
        OnCurrentSession
    }
}
