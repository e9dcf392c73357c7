/*
 * Provides the plugin-specific SDK hooks: the logger tag set, extra container registrations, and
 * empty Run and Stop. Configuration registers a single cache and terminal service, and a new
 * device service for each resolve. It also registers a singleton TerminalSdkSettings built from
 * the system configuration, the host terminal and a dictionary of descriptive attributes.
 * GetAttributes fills that dictionary in independent try blocks, so a failing source is logged and
 * only its keys are missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reactive.Disposables;
using System.Security.Principal;
using Autofac;
using LazyCache;
using LazyCache.Providers;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;
using Terminal.Sdk.Services;

namespace Plugin
{
    /// <summary>
    /// Плагин фронта.
    /// </summary>
    public class FrontPlugin : Sdk.Interfaces.IFrontPlugin
    {
        #region Interface implementations

        /// <inheritdoc />
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            // Called from EntryPoint's logger setup; the organization key is the only tag
            // produced.
            var pluginConfigurationService =
                context.Resolve<BaseConfigurationService<SystemPluginConfig>>();

            var systemPluginConfig = pluginConfigurationService.Get();

            return new Dictionary<string, string> {{"OrganizationKey", systemPluginConfig.OrganizationKey}};
        }

        /// <inheritdoc />
        public void Configuration(ContainerBuilder builder)
        {
            // A single cache instance for the whole container; both configuration services receive
            // it through their constructors.
            builder.Register(context => new CachingService())
                .As<IAppCache>()
                .SingleInstance();

            builder.RegisterType<TerminalService>()
                .As<ITerminalService>()
                .SingleInstance();

            // No lifetime is given, so Autofac creates a new DeviceService on each resolve.
            builder.RegisterType<DeviceService>()
                .As<IDeviceService>();

            // The factory runs once, on first resolve. The server, terminal Id and attributes are
            // snapshots from that moment, and later configuration changes are not reflected in
            // this instance.
            builder
                .Register(context =>
                {
                    var constants = context.Resolve<IGeneralConstantsService>();
                    var operationService = context.Resolve<IOperationService>();
                    var configurationService = context.Resolve<BaseConfigurationService<SystemPluginConfig>>();
                    var attributes = GetAttributes(context.Resolve<ILogger>(), operationService,
                        context.Resolve<IPluginIntegrationService>(), constants,
                        configurationService,
                        context.Resolve<IDeviceService>());

                    // TerminalId is read outside GetAttributes' guards, so a failure getting the
                    // host terminal fails the whole resolve.
                    return new TerminalSdkSettings
                    {
                        Server = configurationService.Get().TerminalServer,
                        TerminalId = operationService.GetHostTerminal().Id,
                        ComponentKey = constants.ProjectName,
                        Attributes = attributes
                    };
                })
                .AsSelf()
                .SingleInstance();
        }

        /// <inheritdoc />
        public void Run(IContainer container, CompositeDisposable subscription)
        {
        }

        /// <inheritdoc />
        public void Stop(IContainer container)
        {
        }

        /// <summary>
        /// Collects dotted-key string attributes describing the terminal. Values may be null where
        /// the host reports nothing. Dictionary.Add throws on a duplicate key, and that ends only
        /// the block that hit it.
        /// </summary>
        private Dictionary<string, string> GetAttributes(
            ILogger logger,
            IOperationService operationService,
            IPluginIntegrationService integrationService,
            IGeneralConstantsService constantsService,
            BaseConfigurationService<SystemPluginConfig> configurationService,
            IDeviceService deviceService)
        {
            var result = new Dictionary<string, string>();

            try
            {
                // If the delivery settings cannot be read, only these two keys are missing.
                var hostDeliverySettings = operationService.GetHostDeliverySettings();
                var defaultDeliveryDuration = hostDeliverySettings.DefaultDeliveryDuration.ToString();
                var defaultSelfServiceDeliveryDuration = hostDeliverySettings.DefaultSelfServiceDeliveryDuration.ToString();

                result.Add("Terminal.Settings.DefaultDeliveryDuration", defaultDeliveryDuration);
                result.Add("Terminal.Settings.DefaultSelfServiceDeliveryDuration", defaultSelfServiceDeliveryDuration);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                var hostRestaurant = operationService.GetHostRestaurant();

                // Null-conditional calls store null for a missing host field instead of throwing
                // and losing the whole restaurant block.
                var restaurantAddress = hostRestaurant.Address?.ToString();
                var restaurantCompanyName = hostRestaurant.CompanyName?.ToString();
                var restaurantDepartmentId = hostRestaurant.DepartmentId.ToString();
                var restaurantLegalAddress = hostRestaurant.LegalAddress?.ToString();
                var restaurantLegalName = hostRestaurant.LegalName?.ToString();
                var restaurantName = hostRestaurant.Name?.ToString();

                result.Add("Restaurant.Address", restaurantAddress);
                result.Add("Restaurant.CompanyName", restaurantCompanyName);
                result.Add("Restaurant.DepartmentId", restaurantDepartmentId);
                result.Add("Restaurant.LegalAddress", restaurantLegalAddress);
                result.Add("Restaurant.LegalName", restaurantLegalName);
                result.Add("Restaurant.Name", restaurantName);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                // Same lookup as TerminalSdkSettings.TerminalId, but here a failure only drops the
                // two terminal keys.
                var hostTerminal = operationService.GetHostTerminal();

                var terminalId = hostTerminal.Id.ToString();
                var terminalName = hostTerminal.Name?.ToString();

                result.Add("Terminal.Id", terminalId);
                result.Add("Terminal.Name", terminalName);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                var hostTerminalsGroup = operationService.GetHostTerminalsGroup();

                var terminalsGroupId = hostTerminalsGroup.Id.ToString();
                var terminalsGroupName = hostTerminalsGroup.Name?.ToString();

                result.Add("Terminal.Group.Id", terminalsGroupId);
                result.Add("Terminal.Group.Name", terminalsGroupName);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                var hostTerminalSettings = operationService.GetHostTerminalSettings();

                // Each culture is recorded twice, as its English display name and its code, for
                // example ru-RU.
                var culture = hostTerminalSettings.Culture?.EnglishName?.ToString();
                var cultureName = hostTerminalSettings.Culture?.Name?.ToString();
                var isMainTerminal = hostTerminalSettings.IsMainTerminal.ToString();
                var uiCulture = hostTerminalSettings.UICulture?.EnglishName?.ToString();
                var uiCultureName = hostTerminalSettings.UICulture?.Name?.ToString();

                result.Add("Terminal.Settings.IsMainTerminal", isMainTerminal);
                result.Add("Terminal.Settings.Culture.Name", cultureName);
                result.Add("Terminal.Settings.Culture.EnglishName", culture);
                result.Add("Terminal.Settings.UICulture.Name", uiCultureName);
                result.Add("Terminal.Settings.UICulture.EnglishName", uiCulture);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                var applicationVersion = integrationService.GetApplicationVersion();

                // Each path is one level above the directory reported. An assembly in A\B\bin
                // gives A\B. A root directory has no parent, so the null Parent throws and this
                // whole block is skipped.
                var pluginDirectoryPath =
                    new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName;
                var configsDirectoryPath =
                    new DirectoryInfo(integrationService.GetConfigsDirectoryPath()).Parent.FullName;
                var dataStorageDirectoryPath =
                    new DirectoryInfo(integrationService.GetDataStorageDirectoryPath()).Parent.FullName;

                result.Add("Terminal.FrontVersion", applicationVersion);
                result.Add("Terminal.PluginDirectoryPath", pluginDirectoryPath);
                result.Add("Terminal.ConfigsDirectoryPath", configsDirectoryPath);
                result.Add("Terminal.DataStorageDirectoryPath", dataStorageDirectoryPath);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                // The device check's result is stored through ToString. Errors here are logged
                // with a message template rather than the raw message.
                var hotUpdate = deviceService.CheckAccessWin32ProcessInstances();
                result.Add("Terminal.HotUpdate", hotUpdate.ToString());
            }
            catch (Exception e)
            {
                logger.Error(e, "[TerminalService] {ErrorMessage}", e.Message);
            }

            try
            {
                var projectName = constantsService.ProjectName;
                var releaseVersion = constantsService.ReleaseVersion;
                var releaseType = constantsService.ReleaseType;

                result.Add($"Plugin.{projectName}.Version", $"{releaseVersion}-{releaseType}");
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                var systemPluginConfig = configurationService.Get();

                // Same OrganizationKey that GetTags sends as the logger tag.
                result.Add("Organization.Key", systemPluginConfig.OrganizationKey);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            try
            {
                // True only when the process runs with an elevated administrator token. With UAC
                // enabled, an administrator account without elevation yields False.
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                var isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

                result.Add("WindowsBuiltInRole.IsAdministrator", isAdmin.ToString());
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }

            // Returns a new dictionary holding the collected entries, with null values kept.
            return result
                .Where(item => item.Key != null)
                .ToDictionary(item => item.Key, item => item.Value);
        }

        #endregion
    }
}
