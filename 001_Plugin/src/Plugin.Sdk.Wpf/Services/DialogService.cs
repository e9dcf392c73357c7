/*
 * Shows a plugin dialog as a borderless, topmost WPF window covering a screen's working area, on a
 * new STA thread, and blocks the caller until the window closes. ShowDialog starts that thread and
 * joins it. On the thread, Show builds the window and points ReactiveUI's process-wide main-thread
 * scheduler at the window's dispatcher, replacing any scheduler an earlier dialog set. It then
 * resolves the view model and its IViewFor from PluginContext.Container, which must already be set
 * through PluginContext.SetContainer.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Screen = System.Windows.Forms.Screen;

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>
    /// Диалоговые окна плагина в отдельном STA потоке.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <inheritdoc />
        public void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Screen screen,
            params Parameter[] parameters) where TViewModel : class
        {
            Exception error = null;

            var thread = new Thread(() =>
            {
                try
                {
                    Show<TViewModel>(screen, parameters);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });

            // WPF windows need a single-threaded apartment, and the apartment state can only be
            // set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            if (error != null)
            {
                // Rethrows the dialog thread's exception on the calling thread and keeps its
                // original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void Show<TViewModel>(Screen screen, Parameter[] parameters) where TViewModel : class
        {
            var area = screen.WorkingArea;
            var window = new Window
            {
                WindowStartupLocation = WindowStartupLocation.Manual,
                WindowStyle = WindowStyle.None,
                Topmost = true,
                Left = area.Left,
                Top = area.Top,
                Width = area.Width,
                Height = area.Height
            };

            // Команды ReactiveUI уведомляют окно в его потоке.
            RxApp.MainThreadScheduler = new DispatcherScheduler(window.Dispatcher);

            var hostScreen = new AppRouterScreen(window);
            // The IScreen parameter is appended after the caller's parameters, so a view model
            // constructor asking for IScreen receives this dialog's AppRouterScreen.
            var viewModel = PluginContext.Container.Resolve<TViewModel>(
                parameters.Append(new TypedParameter(typeof(IScreen), hostScreen)));
            var view = PluginContext.Container.Resolve<IViewFor<TViewModel>>();

            view.ViewModel = viewModel;
            window.Content = view;
            // ShowDialog runs the window's message loop and returns only when the window closes,
            // which lets the thread end and Join return.
            window.ShowDialog();
        }
    }
}
