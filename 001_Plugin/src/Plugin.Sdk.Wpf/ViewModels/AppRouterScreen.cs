using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    /// Экран диалога: его окно и роутер.
    /// </summary>
    public class AppRouterScreen : IScreen
    {
        public AppRouterScreen(Window view)
        {
            View = view;
        }

        /// <summary>
        /// Окно диалога.
        /// </summary>
        public Window View { get; }

        /// <inheritdoc />
        public RoutingState Router { get; } = new RoutingState();
    }
}
