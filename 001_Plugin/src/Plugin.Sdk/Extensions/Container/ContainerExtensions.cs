/*
 * Steps run on the built container. They hand it to a setter, expose its typed services to Splat's
 * Locator, resolve each component whose concrete type carries PrecreationAttribute, and start the
 * plugin. Each step returns the container so the steps can be chained.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Splat;

namespace Plugin.Sdk.Extensions.Container
{
    /// <summary>
    /// Запуск плагина на построенном контейнере.
    /// </summary>
    public static class ContainerExtensions
    {
        /// <summary>
        /// Передача контейнера.
        /// </summary>
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer)
        {
            setContainer(container);

            return container;
        }

        /// <summary>
        /// Локатор ReactiveUI получает сервисы контейнера из его дочерней области.
        /// </summary>
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            var scope = container.BeginLifetimeScope();
            // The child scope is disposed together with the container, so services reached through
            // the Locator live no longer than the container.
            container.Disposer.AddInstanceForDisposal(scope);

            var serviceTypes = container.ComponentRegistry.Registrations
                .SelectMany(registration => registration.Services)
                .OfType<TypedService>()
                .Select(service => service.ServiceType)
                .Distinct();

            foreach (var serviceType in serviceTypes)
            {
                // All factories resolve from the same scope, so single instances match the
                // container's while per-dependency services are created anew on each Locator call;
                // serviceType is a new variable on each iteration, so each factory keeps its own
                // type.
                Locator.CurrentMutable.Register(() => scope.Resolve(serviceType), serviceType);
            }

            return container;
        }

        /// <summary>
        /// Создание всех классов с <see cref="PrecreationAttribute"/>.
        /// </summary>
        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            // LimitType is the implementation type, so the attribute is read from the concrete
            // class; Distinct keeps a class with several registrations from being resolved twice;
            // Resolve by that type works only if the class is also registered as itself.
            var types = container.ComponentRegistry.Registrations
                .Select(registration => registration.Activator.LimitType)
                .Where(type => type.GetCustomAttribute<PrecreationAttribute>() != null)
                .Distinct();

            foreach (var type in types)
            {
                container.Resolve(type);
            }

            return container;
        }

        /// <summary>
        /// Запуск плагина.
        /// </summary>
        public static IContainer RunPlugin(this IContainer container, IFrontPlugin frontPlugin,
            CompositeDisposable subscription)
        {
            frontPlugin.Run(container, subscription);

            return container;
        }
    }
}
