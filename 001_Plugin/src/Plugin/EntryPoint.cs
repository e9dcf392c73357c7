/*
 * Serves as the plugin entry point for the front API. The constructor builds the Autofac container
 * from this assembly's workers, handlers, payment and cheque processors, screens, services and
 * configurations. It then creates components marked for precreation and runs FrontPlugin. Dispose
 * stops FrontPlugin, disposes the container, then disposes the shared subscription, and finally
 * flushes Serilog. Each step has its own try block, so one failure is logged and the later steps
 * still run.
 */
using System;
using System.Reflection;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using Autofac;
using Plugin.App.Services;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Wpf.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;

namespace Plugin
{
    /// <summary>
    /// Параметры входной точки.
    /// </summary>
    [PluginLicenseModuleId(GeneralConstantsService.PluginLicense)]
    public sealed class EntryPoint : IFrontPlugin
    {
        #region Fields

        private readonly IContainer _container;
        private readonly Sdk.Interfaces.IFrontPlugin _frontPlugin;
        private readonly CompositeDisposable _subscription;

        #endregion

        #region Constructors

        /// <summary>
        /// Вход в плагин.
        /// </summary>
        public EntryPoint()
        {
            // A startup failure is only logged, and fields not yet assigned stay null. Dispose's
            // separate try blocks then catch and log the errors that result.
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                // Passed to the worker, handler and processor registrations and to RunPlugin;
                // disposed last in Dispose.
                _subscription = new CompositeDisposable();
                _frontPlugin = new FrontPlugin();

                // Registration calls only describe components; nothing is created until Build. The
                // built container is then handed to the WPF locator and the reactive lifetime
                // scope. After that, precreated types are instantiated and the plugin is run. The
                // logger's tags come from FrontPlugin.GetTags, which resolves from this container.
                _container = new ContainerBuilder()
                    .AddIiko()
                    .AddLogger(() => new LoggerConfiguration(), _frontPlugin.GetTags)
                    .AddAndRegisterWorkers(assembly, _subscription)
                    .AddAndRegisterHandlers(assembly, _subscription)
                    .AddGeneralConstantsService<GeneralConstantsService>()
                    .AddAndRegisterPaymentProcessors(assembly, _subscription)
                    .AddAndRegisterChequeTaskProcessor(assembly, _subscription)
                    .RegisterScreens(assembly)
                    .RegisterServices(assembly)
                    .AddPluginConfigurations(_frontPlugin)
                    .Build()
                    .SetContainerToLocator(Sdk.Wpf.PluginContext.SetContainer)
                    .SetReactiveLifetimeScope()
                    .CreateAllWithPrecreationAttribute()
                    .RunPlugin(_frontPlugin, _subscription);
            }
            catch (Exception e)
            {
                // Uses the host API's own log rather than Serilog, whose configuration lives in
                // the container that may have failed.
                PluginContext.Log.Error(e.Message, e);
            }
        }

        #endregion

        #region Interface implementations

        /// <inheritdoc />
        public void Dispose()
        {
            try
            {
                _frontPlugin.Stop(_container);
            }
            catch (InvalidComObjectException e)
            {
                // An InvalidComObjectException means a COM object was already separated from its
                // wrapper during shutdown. It is logged as a warning rather than an error.
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            try
            {
                _container.Dispose();
            }
            catch (InvalidComObjectException e)
            {
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            try
            {
                _subscription.Dispose();
            }
            catch (InvalidComObjectException e)
            {
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            // Flushes buffered Serilog events once every component has been released.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }

        #endregion
    }
}
