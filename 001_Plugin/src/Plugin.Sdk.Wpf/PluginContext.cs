using Autofac;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Контейнер плагина для окон.
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// Контейнер плагина.
        /// </summary>
        public static IContainer Container { get; private set; }

        /// <summary>
        /// Передача контейнера плагина.
        /// </summary>
        public static void SetContainer(IContainer container)
        {
            Container = container;
        }
    }
}
