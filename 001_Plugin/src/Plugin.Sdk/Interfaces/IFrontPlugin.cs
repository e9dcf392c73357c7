using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Плагин фронта: его теги, регистрации, запуск и остановка.
    /// </summary>
    public interface IFrontPlugin
    {
        /// <summary>
        /// Теги, которые логгер добавляет к каждому событию.
        /// </summary>
        Dictionary<string, string> GetTags(IComponentContext context);

        /// <summary>
        /// Регистрации плагина в контейнере.
        /// </summary>
        void Configuration(ContainerBuilder builder);

        /// <summary>
        /// Запуск плагина после построения контейнера.
        /// </summary>
        void Run(IContainer container, CompositeDisposable subscription);

        /// <summary>
        /// Остановка плагина.
        /// </summary>
        void Stop(IContainer container);
    }
}
