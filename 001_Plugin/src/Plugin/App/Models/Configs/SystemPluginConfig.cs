using System.Xml.Serialization;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Helpers;

namespace Plugin.App.Models.Configs
{
    /// <summary>
    /// Конфигурация плагина.
    /// </summary>
    public class SystemPluginConfig
    {
        #region Properties

        /// <summary>
        /// Ключ организации.
        /// </summary>
        public string OrganizationKey { get; set; }

        /// <summary>
        /// Адрес сервера управления терминалами.
        /// </summary>
        public string TerminalServer { get; set; }

        #endregion
    }
}
