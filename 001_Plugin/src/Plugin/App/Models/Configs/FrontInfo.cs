using System;
using System.Xml.Serialization;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Helpers;

namespace Plugin.App.Models.Configs
{
    /// <summary>
    /// Информация о фронте.
    /// </summary>
    public class FrontInfo
    {
        #region Properties

        /// <summary>
        /// Версия фронт клиента.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Идентификатор фронт клиента.
        /// </summary>
        public Guid TerminalId { get; set; }

        /// <summary>
        /// Имя фронт клиента.
        /// </summary>
        public string TerminalName { get; set; }

        /// <summary>
        /// Идентификатор группы фронт клиента.
        /// </summary>
        public Guid TerminalsGroupId { get; set; }

        /// <summary>
        /// Имя группы фронт клиента.
        /// </summary>
        public string TerminalsGroupName { get; set; }

        #endregion
    }
}
