/*
 * Code-behind of the support QR window. While the view is active, it binds QrCodeSource to
 * QrCodeImage and CloseCommand to CloseButton. It applies the SDK theme resources when a
 * ResourceService is registered, and it starts QR generation when the control loads.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using ReactiveUI;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class SupportQRView : IViewFor<SupportQRViewModel>
    {
        #region Dependency properties

        /// <summary>
        /// Dependency property backing ViewModel, so the view model can be set and bound through
        /// WPF.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                nameof(ViewModel),
                typeof(SupportQRViewModel),
                typeof(SupportQRView));

        #endregion

        #region Interface IViewFor dependency properties

        public SupportQRViewModel ViewModel
        {
            get => (SupportQRViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SupportQRViewModel) value;
        }

        #endregion

        public SupportQRView()
        {
            InitializeComponent();

            // Bindings are added to the activation scope and removed when the view deactivates.
            this.WhenActivated((disposable) =>
            {
                this.OneWayBind(ViewModel, x => x.QrCodeSource, x => x.QrCodeImage.Source).DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton).DisposeWith(disposable);
            });

            // Both null-conditionals let the view build without a locator or ResourceService; it
            // then keeps its default resources.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewModel must already be set when Loaded fires. RunAsync starts the command without
            // awaiting it, so failures reach only the view model's ThrownExceptions logging.
            ViewModel.GenerateQrCodeCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
