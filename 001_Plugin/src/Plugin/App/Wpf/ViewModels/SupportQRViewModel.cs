/*
 * Backs the support QR window: it renders the given text as a QR drawing and closes the window on
 * request. The QR is computed on a background task, but the image is created and assigned on the
 * window's dispatcher, which is found through the host screen's view. Exceptions from both
 * commands are logged through subscriptions held in one composite disposable. Close releases that
 * disposable after closing the window.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using QRCoder;
using QRCoder.Xaml;
using Plugin.Sdk.Wpf.ViewModels;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel окна QR кода.
    /// </summary>
    public partial class SupportQRViewModel : ReactiveObject, IRoutableViewModel
    {
        #region Fields

        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly string _qrCodeString;

        #endregion

        #region Properties

        /// <summary>
        /// Assigned only inside GenerateQrCode on the dispatcher thread; SupportQRView binds it
        /// one-way to its image.
        /// </summary>
        [Reactive] public partial DrawingImage QrCodeSource { get; set; }

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen with a view. Otherwise the `as` cast yields
        /// null and reading Dispatcher throws NullReferenceException.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        #endregion

        #region Interface IRoutableViewModel properties

        /// <inheritdoc />
        public string UrlPathSegment => nameof(SupportQRViewModel);

        /// <inheritdoc />
        public IScreen HostScreen { get; }

        #endregion

        public SupportQRViewModel(ILogger logger, IScreen screen, string qrCodeString)
        {
            _qrCodeString = qrCodeString;
            _logger = logger;
            HostScreen = screen;

            GenerateQrCodeCommand = ReactiveCommand.CreateFromObservable(GenerateQrCode);
            CloseCommand = ReactiveCommand.Create(Close);

            _disposables = new CompositeDisposable();

            // Subscribing to ThrownExceptions keeps ReactiveUI from routing command errors to its
            // default exception handler; here they are only logged.
            _disposables.Add(GenerateQrCodeCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(CloseCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
        }

        #region Commands

        public ReactiveCommand<Unit, Unit> GenerateQrCodeCommand { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        #endregion

        #region Methods

        public IObservable<Unit> GenerateQrCode()
        {
            // StartAsync wraps the task as a single-value observable whose completion is delivered
            // on the main thread scheduler. The encoding work itself runs inside the started task.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                using (var qrGenerator = new QRCodeGenerator())
                {
                    // ECC level L is the lowest QR error correction, which gives the fewest
                    // modules for a given text.
                    using (var qrCodeData = qrGenerator.CreateQrCode(_qrCodeString, QRCodeGenerator.ECCLevel.L))
                    {
                        using (var qrCode = new XamlQRCode(qrCodeData))
                        {
                            // GetGraphic runs inside Invoke so the DrawingImage is created on the
                            // window's thread, the thread that uses it for binding. Invoke blocks
                            // until the assignment finishes, so qrCode is not disposed before use.
                            Dispatcher.Invoke(() =>
                            {
                                // Ten pixels per module, opaque black modules, a fully transparent
                                // light colour, and false to omit the quiet-zone border.
                                QrCodeSource = qrCode.GetGraphic(10, "#FF000000",
                                    "#00FFFFFF", false);
                            });
                        }
                    }
                }
            }), RxApp.MainThreadScheduler);
        }

        private void Close()
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    (HostScreen as AppRouterScreen).View.Close();
                }
                finally
                {
                    // Runs in finally so the logging subscriptions end even when closing the view
                    // throws.
                    _disposables.Dispose();
                }
            });
        }

        #endregion
    }
}
