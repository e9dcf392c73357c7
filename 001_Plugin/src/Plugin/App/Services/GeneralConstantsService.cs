using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    /// <summary>
    /// Сервис для работы с общими для плагина константами.
    /// </summary>
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        /// <summary>
        /// Опция доступа к плагину.
        /// </summary>
        public const int PluginLicense = 61040018;

        /// <summary>
        /// Версия плагина.
        /// </summary>
        public const string Version = "0.2.1.59";

        #region Interface implementations

        /// <inheritdoc />
        public int PluginLicenseModuleId => PluginLicense;

        /// <inheritdoc />
        public string IikoUserPin => "<IIKO_USER_PIN>";

        /// <inheritdoc />
        public string ReleaseVersion => Version;

        /// <inheritdoc />
        public string SentryDsn => "https://SENTRY_PUBLIC_KEY@sentry.vendor.example/20";

        /// <inheritdoc />
        public string ElkUrl => "https://logs.vendor.example";

        /// <inheritdoc />
        public string ProjectName => "iiko-braleria-system";

        /// <inheritdoc />
        public string ReleaseType => "market";

        /// <inheritdoc />
        public string AppMetricaToken => string.Empty;

        #endregion
    }
}
