/*
 * Registers a plugin assembly's views and routable view models with Autofac, then the dialog
 * service and the resource service as single shared instances. A loadable class implementing a
 * closed IViewFor<> is registered under that interface, so DialogService can later resolve it as
 * IViewFor<TViewModel>; any other class implementing IRoutableViewModel is registered as itself.
 */
using System.Linq;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Extensions
{
    /// <summary>
    /// Регистрации окон плагина.
    /// </summary>
    public static class ScreenExtensions
    {
        /// <summary>
        /// Представления (IViewFor) и ViewModel сборки, сервис диалогов и ресурсов.
        /// </summary>
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetLoadableClasses())
            {
                // Only the first IViewFor<> interface found is used, and because of the else
                // branch a class that is both a view and a routable view model is registered only
                // as the view.
                var view = type.GetInterfaces().FirstOrDefault(item =>
                    item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IViewFor<>));

                if (view != null)
                {
                    builder.RegisterType(type).As(view);
                }
                else if (typeof(IRoutableViewModel).IsAssignableFrom(type))
                {
                    builder.RegisterType(type).AsSelf();
                }
            }

            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<ResourceService>().AsSelf().SingleInstance();

            return builder;
        }
    }
}
