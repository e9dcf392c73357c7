/*
 * Loads and saves one XML configuration of type T in the host's configs directory, through a
 * LazyCache entry keyed by the full path of the main file. Get returns the cached value, or reads
 * the main file, then the base file. If neither gives an object, Get writes the derived class's
 * default to the base file and returns that. Save writes the main file and replaces the cached
 * value. Derived classes supply both file names and the default.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LazyCache;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Базовый сервис конфигурационного файла: <see cref="ConfigFileName"/>, иначе <see cref="BaseConfigFileName"/>,
    /// иначе конфигурация по умолчанию, записанная как <see cref="BaseConfigFileName"/>.
    /// </summary>
    public abstract class BaseConfigurationService<T> where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache,
            ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        #region Properties

        /// <summary>
        /// Имя файла конфигурации по умолчанию.
        /// </summary>
        protected abstract string BaseConfigFileName { get; }

        /// <summary>
        /// Имя файла конфигурации.
        /// </summary>
        protected abstract string ConfigFileName { get; }

        /// <summary>
        /// Because the key is a path, two services with the same ConfigFileName share one cache
        /// entry.
        /// </summary>
        private string CacheKey => GetPath(ConfigFileName);

        #endregion

        #region Methods

        /// <summary>
        /// Конфигурация по умолчанию.
        /// </summary>
        protected abstract T GetDefaultConfig();

        /// <summary>
        /// Получение конфигурации.
        /// </summary>
        public T Get()
        {
            // Example: with no main file and an unreadable base file, both reads give null and the
            // default overwrites the base file; the main file is written only by Save.
            return _appCache.GetOrAdd(CacheKey, () => Read(ConfigFileName) ?? Read(BaseConfigFileName) ?? Write(BaseConfigFileName, GetDefaultConfig()));
        }

        /// <summary>
        /// Сохранение конфигурации.
        /// </summary>
        public void Save(T config)
        {
            // Write runs before the cache update, so if serialisation throws the cache keeps the
            // old value, while File.Create has already emptied the file.
            _appCache.Add(CacheKey, Write(ConfigFileName, config));
        }

        private string GetPath(string fileName)
        {
            return Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);
        }

        private T Read(string fileName)
        {
            var path = GetPath(fileName);

            // A missing file is not logged; null just lets Get fall back to the next source.
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (T) new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                // A file that cannot be opened or holds invalid XML is logged and treated like a
                // missing one; the null check allows a service built without a logger.
                _logger?.Error(e, "Config {Path} can't be read: {ErrorMessage}", path, e.Message);
                return null;
            }
        }

        private T Write(string fileName, T config)
        {
            var path = GetPath(fileName);

            // Creates the configs directory when it does not exist yet, so writing the first
            // default succeeds.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }

            return config;
        }

        #endregion
    }
}
