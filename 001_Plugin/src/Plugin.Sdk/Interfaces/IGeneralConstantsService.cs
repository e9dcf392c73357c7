namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Общие для плагина константы.
    /// </summary>
    public interface IGeneralConstantsService
    {
        /// <summary>
        /// Опция доступа к плагину.
        /// </summary>
        int PluginLicenseModuleId { get; }

        /// <summary>
        /// Пин пользователя iiko.
        /// </summary>
        string IikoUserPin { get; }

        /// <summary>
        /// Версия плагина.
        /// </summary>
        string ReleaseVersion { get; }

        /// <summary>
        /// DSN сентри.
        /// </summary>
        string SentryDsn { get; }

        /// <summary>
        /// Адрес ELK.
        /// </summary>
        string ElkUrl { get; }

        /// <summary>
        /// Имя проекта.
        /// </summary>
        string ProjectName { get; }

        /// <summary>
        /// Тип релиза.
        /// </summary>
        string ReleaseType { get; }

        /// <summary>
        /// Токен AppMetrica.
        /// </summary>
        string AppMetricaToken { get; }
    }
}
