/*
 * Autofac registration extensions for a plugin. They register the host services read from
 * Resto.Front.Api's PluginContext, a Serilog logger writing daily files under the host's data
 * storage, and the assembly's workers, event handlers, payment and cheque-task processors and
 * classes whose names end in Service. Workers, handlers and processors go through RegisterAll as
 * single instances. Creating one adds a disposable to the caller's CompositeDisposable: the object
 * itself, or for processors the handle returned by the host. Disposing that composite then
 * releases them. Every method returns the builder for chaining.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Extensions.Builder
{
    /// <summary>
    /// Регистрации плагина в контейнере.
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Gives a local timestamp with milliseconds and offset, a three-letter upper-case level,
        /// the message with literal strings unquoted (lj), then the enriched properties, including
        /// the plugin tags.
        /// </summary>
        private const string OutputTemplate =
            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj} {Properties}{NewLine}{Exception}";

        /// <summary>
        /// Сервисы iikoFront.
        /// </summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            // The delegates read PluginContext at resolve time, not at registration, so the host
            // must have set it by then; ExternallyOwned stops Autofac from disposing host objects
            // together with the container.
            builder.Register(context => PluginContext.Operations).As<IOperationService>().ExternallyOwned();
            builder.Register(context => PluginContext.Integration).As<IPluginIntegrationService>().ExternallyOwned();

            return builder;
        }

        /// <summary>
        /// Логгер с тегами плагина в папку Logs хранилища данных.
        /// </summary>
        public static ContainerBuilder AddLogger(this ContainerBuilder builder,
            Func<LoggerConfiguration> getConfiguration, Func<IComponentContext, Dictionary<string, string>> getTags)
        {
            // Built once on first resolve and also stored in Serilog's static Log.Logger, so code
            // logging through Log writes to the same file.
            builder.Register(context =>
                {
                    var configuration = getConfiguration();

                    foreach (var tag in getTags(context))
                    {
                        // Each tag Key=Value is attached to every log event and printed through
                        // {Properties}.
                        configuration.Enrich.WithProperty(tag.Key, tag.Value);
                    }

                    // With the daily interval, Serilog inserts the date before the extension of
                    // log-.txt, giving one file per day in the Logs folder.
                    var path = Path.Combine(context.Resolve<IPluginIntegrationService>().GetDataStorageDirectoryPath(),
                        "Logs", "log-.txt");

                    Log.Logger = configuration.WriteTo
                        .File(path, outputTemplate: OutputTemplate, rollingInterval: RollingInterval.Day)
                        .CreateLogger();

                    return Log.Logger;
                })
                .As<ILogger>()
                .SingleInstance();

            return builder;
        }

        /// <summary>
        /// Воркеры сборки.
        /// </summary>
        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription)
        {
            return builder.RegisterAll<IWorker>(assembly, (context, worker) => subscription.Add(worker));
        }

        /// <summary>
        /// Обработчики событий сборки.
        /// </summary>
        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription)
        {
            return builder.RegisterAll<IEventsHandler>(assembly, (context, handler) => subscription.Add(handler));
        }

        /// <summary>
        /// Сервис общих констант.
        /// </summary>
        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder)
            where T : IGeneralConstantsService
        {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();

            return builder;
        }

        /// <summary>
        /// Платёжные процессоры сборки, зарегистрированные в iikoFront.
        /// </summary>
        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder,
            Assembly assembly, CompositeDisposable subscription)
        {
            // The processor is handed to the host when it is first created, and the handle the
            // host returns is kept in the subscription for disposal.
            return builder.RegisterAll<IPaymentProcessor>(assembly, (context, processor) =>
                subscription.Add(context.Resolve<IOperationService>().RegisterPaymentSystem(processor)));
        }

        /// <summary>
        /// Обработчики чековых заданий сборки, зарегистрированные в iikoFront.
        /// </summary>
        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder,
            Assembly assembly, CompositeDisposable subscription)
        {
            return builder.RegisterAll<IChequeTaskProcessor>(assembly, (context, processor) =>
                subscription.Add(context.Resolve<IOperationService>().RegisterChequeTaskProcessor(processor)));
        }

        /// <summary>
        /// Сервисы сборки (классы «…Service»): как они сами, их интерфейсы и базовый сервис конфигурации.
        /// </summary>
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
        {
            // Selection is by class name only: each loadable concrete class ending in Service
            // becomes one shared instance, available as itself and under every interface it
            // implements.
            foreach (var type in assembly.GetLoadableClasses().Where(type => type.Name.EndsWith("Service")))
            {
                var registration = builder.RegisterType(type).AsSelf().AsImplementedInterfaces().SingleInstance();

                // Only a direct BaseConfigurationService<T> base is matched, so a class that
                // derives through an intermediate class is not registered under that base type.
                if (type.BaseType?.IsGenericType == true &&
                    type.BaseType.GetGenericTypeDefinition() == typeof(BaseConfigurationService<>))
                {
                    registration.As(type.BaseType);
                }
            }

            return builder;
        }

        /// <summary>
        /// Регистрации самого плагина.
        /// </summary>
        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder,
            Interfaces.IFrontPlugin frontPlugin)
        {
            // The plugin's registrations come after any made earlier in the chain, and in Autofac
            // the last registration of a service becomes its default.
            frontPlugin.Configuration(builder);

            return builder;
        }

        private static ContainerBuilder RegisterAll<TService>(this ContainerBuilder builder, Assembly assembly,
            Action<IComponentContext, TService> onCreated)
        {
            // Classes implementing TService directly or through a base class are both picked.
            foreach (var type in assembly.GetLoadableClasses().Where(typeof(TService).IsAssignableFrom))
            {
                // AsSelf and As<TService> share one registration, so resolving by the class or by
                // TService returns the same single instance, and OnActivated runs onCreated at
                // most once per type.
                builder.RegisterType(type)
                    .AsSelf()
                    .As<TService>()
                    .SingleInstance()
                    .OnActivated(args => onCreated(args.Context, (TService) args.Instance));
            }

            return builder;
        }
    }
}
