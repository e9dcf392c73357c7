// Stand-in for the part of ReactiveUI.WPF (not served by any registry) that this plug-in needs:
// WhenActivated on WPF elements. ReactiveUI finds ReactiveUI.Wpf.Registrations when it initialises.
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf
{
    /// <summary>Registers the WPF activation fetcher with ReactiveUI.</summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        }
    }

    /// <summary>A WPF element is active between its Loaded and Unloaded events.</summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view)
        {
            return typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;
        }

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement) view;
            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                handler => element.Loaded += handler, handler => element.Loaded -= handler).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                handler => element.Unloaded += handler, handler => element.Unloaded -= handler).Select(_ => false);

            return loaded.Merge(unloaded).StartWith(element.IsLoaded).DistinctUntilChanged();
        }
    }
}
